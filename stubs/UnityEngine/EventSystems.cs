// Stand-in for the Unity engine's UnityEngine.EventSystems: the game imports the namespace (LevelSelectScene.cs)
// and uses none of it; the namespace needs one type to exist.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
