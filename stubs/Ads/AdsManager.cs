// Stand-in for the game's ad SDK wrapper (the scene object "AdsManager"): no ad service here; it keeps
// whether the banner is shown.
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public bool BannerShown { get; private set; }

    public void ShowBanner() { BannerShown = true; }

    public void HideBanner() { BannerShown = false; }
}
