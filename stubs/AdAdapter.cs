// Stand-in for the ad network binding (no ad network here): a placeholder banner height while ads
// show, and interstitials that are only logged.
using UnityEngine;

public class AdAdapter : MonoBehaviour
{
	private const int BannerHeight = 50;

	public static int GetAdMobHeight(bool showAds)
	{
		return showAds ? BannerHeight : 0;
	}

	public static void ShowInterstitial()
	{
		Debug.Log("ads: interstitial shown");
	}
}
