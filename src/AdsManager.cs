using UnityEngine;

/// <summary>
/// Shows an interstitial ad at each placement through the ad service, unless the ads were bought
/// off (GameManager.AdsRemover). It sits on the GameManager's object, so it lives through scene
/// loads.
/// </summary>
public class AdsManager : SingletonBehaviour<AdsManager> {
  public enum AdPlacement { MainMenu, GamePass, GameOver }

  public void ShowAd( AdPlacement placement ) {
    if( GameManager.Instance.AdsRemover ) return;

    AdService.ShowInterstitial( placement.ToString() );
  }
}
