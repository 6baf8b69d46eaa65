// Stand-in for the Unity engine's UnityEngine.SocialPlatforms: the game imports the namespace (NoEntry*.cs)
// and uses none of it; the namespace needs one type to exist.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}
