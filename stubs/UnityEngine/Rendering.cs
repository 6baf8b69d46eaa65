// Stand-in for the Unity engine's UnityEngine.Rendering namespace (imported by AssetBundleManager).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
