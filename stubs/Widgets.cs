// Stand-ins for outside widgets: ProgressBar's ProgressRadialBehaviour (a radial bar showing Value,
// 0 to 100), ScrollRectEx (a ScrollRect that hands drags on to its parent), and the ad network,
// which only records a banner request.
using UnityEngine;
using UnityEngine.UI;

namespace ProgressBar
{
    public class ProgressRadialBehaviour : MonoBehaviour
    {
        public float Value;
    }
}

public class ScrollRectEx : ScrollRect { }

namespace Ads
{
    public static class AdNetwork
    {
        public static int bannerRequests;

        public static void RequestBanner()
        {
            bannerRequests++;
            Debug.Log("Ad banner requested");
        }
    }
}
