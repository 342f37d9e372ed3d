/*
 * Turns the device's sideways tilt into a steering value. Update scales the accelerometer's x
 * reading by 4, eases it toward the previous value and clamps it to -1..1. GetValue then caps it
 * by the selected car's speed and returns 0 once the game has ended. Resume and crash protection
 * events clear both stored readings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TiltInput : MonoBehaviour {
  public Text debugText;

  public float sensitivity = 8f;

  private float accX;
  private float prevAccX;



  private CarData carData {
    get { return GameManager.Instance.carDatas[ GameManager.Instance.SelectedCar ]; }
  }



  public float GetValue() {
    if( GameManager.Instance.gameEnd ) return 0;

    if( accX > carData.speed )
      accX = carData.speed;
    else if( accX < -carData.speed )
      accX = -carData.speed;

    return accX;
  }



	void Start() {
		GameManager.OnGameResume += Reset;
    GameManager.OnShowUseCrashProtection += Reset;
    GameManager.OnShowBuyCrashProtection += Reset;


    Reset();
	}

  void OnDestroy() {
    GameManager.OnGameResume -= Reset;
    GameManager.OnShowUseCrashProtection -= Reset;
    GameManager.OnShowBuyCrashProtection -= Reset;
  }

  void Update () {
    accX = Input.acceleration.x * 4;
    // The Lerp factor is deltaTime times sensitivity: at 0.02 s and 8 it is 0.16, so each frame
    // moves 16% of the way toward the new reading.
    accX = Mathf.Clamp( Mathf.Lerp( prevAccX, accX, Time.deltaTime * sensitivity ), -1, 1 );
    prevAccX = accX;

    if( debugText ) {
      debugText.text = "" + GetValue();
    }
  }

  public void Reset () {
    accX = 0;
    prevAccX = 0;
  }


}
