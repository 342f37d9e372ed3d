// Stands in for the ad service's plug-in, through which AdsManager shows interstitial ads. It
// shows nothing: it writes the placement it was asked to show to the log.
using UnityEngine;

public static class AdService
{
    public static void ShowInterstitial(string placement)
    {
        Debug.Log("Ad: " + placement);
    }
}
