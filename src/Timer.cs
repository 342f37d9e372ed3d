/*
 * Counts play time for the current level, shows it as minutes and seconds, and removes stars as
 * the time passes set limits. Reset sets up a run: it restores three stars and takes targetTime
 * from the level's entry in GameManager.TargetTimes, plus extra time for the selected mode. Update
 * stops counting while the game has ended, is paused or is showing the continue prompt.
 * CurrentScore combines the remaining stars with the elapsed time.
 */
using UnityEngine;
using UnityEngine.UI;

public class Timer : SingletonBehaviour<Timer> {
  public Text timeText;
  public GameObject star1, star2, star3;

  public float currentTime;

  public int currentStar;

  public float additionalTimeForNormal;
  public float additionalTimeForFun = 30f;
  public float additionalTimeForKids = 60;
  public float additionalTimeForInvinsible = 1000;

  public float twoStarsOffset = 45f;
  public float oneStarOffset = 90f;




  private float targetTime;


  public int CurrentScore {
    get {
      // Example: 2 stars at 120.5 s give 2 × (1000 − 120) = 1760; with zero stars the score is
      // always 0.
      return currentStar * ( 1000 - (int)currentTime );
    }
  }




  void Update() {
    if( GameManager.Instance.gameEnd || GameManager.Instance.showContinue || GameManager.Instance.gamePause )
      return;

    currentTime += Time.deltaTime;

    // Seconds round up, so 0.1 s already shows as 00:01.
    int seconds = Mathf.CeilToInt( currentTime );
    int sec = seconds % 60;
    int min = seconds / 60;

    // The three checks are not exclusive and run in order; with a target of 60, stars drop at 60,
    // 105 and 150 s, ending at currentStar 0.
    if( currentTime >= targetTime ) {
      star3.SetActive( false ); currentStar = 2;
    }
    if( currentTime >= targetTime + twoStarsOffset ) { 
      star2.SetActive( false ); currentStar = 1;
    }
    if( currentTime >= targetTime + oneStarOffset ) {
      star1.SetActive( false ); currentStar = 0;
    }

    timeText.text = string.Format( "{0:00}:{1:00}", min, sec ) + " SEC";
  }

  public void Reset() {
    currentTime = 0;
    currentStar = 3;
    star1.SetActive( true );
    star2.SetActive( true );
    star3.SetActive( true );

    // Levels beyond the end of the table reuse the last target time.
    if( GameManager.Instance.selectedLevel >= GameManager.Instance.TargetTimes.Length ) {
      targetTime = GameManager.Instance.TargetTimes[ GameManager.Instance.TargetTimes.Length - 1 ];
    }
    else {
      targetTime = GameManager.Instance.TargetTimes[ GameManager.Instance.selectedLevel ];
    }

    switch( GameManager.Instance.selectedMode ) {
      case GameManager.GameMode.Normal:     targetTime += additionalTimeForNormal;    break;
      case GameManager.GameMode.Fun:        targetTime += additionalTimeForFun;       break;
      case GameManager.GameMode.Kids:       targetTime += additionalTimeForKids;      break;
      case GameManager.GameMode.Invincible: targetTime += additionalTimeForInvinsible;break;
    }
  }
}
