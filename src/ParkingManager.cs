/*
 * Scores a parking mission for the selected car and decides when it ends. Start builds linear
 * scoring formulas from the min and max distance and angle. It keeps every checkpoint but the
 * first hidden, and shows the parking area only for a finish line. Update recomputes distance and
 * angle accuracy each frame from the vehicle's flattened position and heading. Once canPark is
 * set, LateUpdate applies the win rule for the mission type, and the gameEnd flag limits it to one
 * GameOver call. TryToCheckPoint and BackOneCheckpoint move checkpointIdx through the list and
 * open parking after the last checkpoint.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ParkingManager : SingletonBehaviour<ParkingManager> {

    VehicleParent vp { get { return VehicleManager.Instance.vp; } }
    CarData carData { get { return GameManager.Instance.carDatas[GameManager.Instance.SelectedCar]; } }

    public enum ParkingType { FinishLine, ParkInArea, ParkInAreaWithIndicator }
    public ParkingType parkingType;
    public bool playerInParkingArea;

    public string parkingAreaTag = "Parking Area";
    public Transform parkingAreaCenter;

    public string checkpointTag = "Checkpoint";
    public List <Transform> checkpoints = new List<Transform>();

    public int distanceAcc;
    public int angleAcc;
    public int totalAcc;

    public float minPosition = 0.5f;
    public float maxPosition = 6.0f;
    public float minAngle = 3.0f;
    public float maxAngle = 14.0f;

    public float winAcc = 75;

    public int checkpointIdx;

    float distanceSlope, distanceOffset, angleSlope, angleOffset;
    Vector3 carPosition;
    float distance, angle;
    bool gameEnd;
    public bool canPark;

    void Start () {
        playerInParkingArea = false;
        // The inspector value of winAcc is overwritten by the car's difficulty scaled by 100.
        winAcc = carData.difficulty * 100;
        // Linear distance score: 100 at minPosition, 0 at maxPosition; with defaults the slope is
        // about -18.2, the offset about 109.
        distanceSlope = 100 / (minPosition - maxPosition);
        distanceOffset = -distanceSlope * maxPosition;
        // Angle penalty: 0 at minAngle, 100 at maxAngle; with defaults the slope is about 9.1,
        // the offset about -27.3.
        angleSlope = 100 / (maxAngle - minAngle);
        angleOffset = -angleSlope * minAngle;
        if(parkingType == ParkingType.FinishLine){
            canPark = true;
        }else{
            canPark = false;
        }
        gameEnd = false;
        parkingAreaCenter = GameObject.FindGameObjectWithTag(parkingAreaTag)?.transform;
        if (parkingAreaCenter){
            if(parkingType == ParkingType.FinishLine){
                parkingAreaCenter.gameObject.SetActive(true);
            }else{
                parkingAreaCenter.gameObject.SetActive(false);
            }
        }else{
            Debug.LogError("Not found 'ParkingArea'!!!");
        }
        checkpoints.Clear();
        checkpointIdx = 0;
        GameObject[] cps = GameObject.FindGameObjectsWithTag(checkpointTag);
        if(cps.Length > 0){
            foreach (GameObject _cp in cps){
                checkpoints.Add(_cp.transform);
                _cp.SetActive(false);
            }
            // Sorting by name fixes the visiting order; string comparison puts a name like CP10
            // before CP2.
            checkpoints.Sort((x, y) => string.Compare(x.name, y.name));
            checkpoints[0].gameObject.SetActive(true);
        }else{
            Debug.LogError("Not found 'Checkpoint'!!!");
        }
    }
	void Update () {
        if (!vp) { return; }
        carPosition = vp.transform.position;
        // Height is dropped so only horizontal offset counts; areaPosition is flattened the same
        // way.
        carPosition.y = 0;

        distance = Vector3.Distance(carPosition, areaPosition);
        // Vector3.Angle gives 0 to 180 degrees, so a car facing backwards gets the full 100
        // penalty and a total of 0.
        angle = Vector3.Angle(vp.transform.forward, parkingAreaCenter.forward);

        // The cast truncates before clamping. With the default limits, a distance of 2 gives
        // -18.18*2 + 109.09 = 72.7, so 72; an angle of 5 gives 9.09*5 - 27.27 = 18.
        distanceAcc = Mathf.Clamp((int)(distanceSlope * distance + distanceOffset), 0, 100);
        angleAcc = Mathf.Clamp((int)(angleSlope * angle + angleOffset), 0, 100);
        // The angle penalty is subtracted from the distance score, so the example gives 72 - 18 =
        // 54.
        totalAcc = Mathf.Clamp(distanceAcc - angleAcc, 0, 100);
	}
	void LateUpdate () {

        // Nothing is judged while parking is closed or while CarController reports flying.
        if (!canPark || CarController.Instance.flying)
        {
            return;
        }

        switch (parkingType) {
			case ParkingType.FinishLine:
                if(!gameEnd && playerInParkingArea)
                {
                    gameEnd = true;
				    // A finish line is open from Start, so arriving before checkpointIdx reaches
				    // the count means a checkpoint was skipped.
				    if(checkpointIdx == checkpoints.Count){
                        missionResult.text = "Level completed!";
					    GameManager.Instance.GameOver(true);
				    }else{
                        missionResult.text = "Level failed, you missed a checkpoint!";
                        GameManager.Instance.GameOver(false);
                    }					
				}
				break;
			case ParkingType.ParkInArea:
				if (!gameEnd && playerInParkingArea && CarController.Instance.MostlyStopped()){
					gameEnd = true;
					missionResult.text = "Level completed!";
                    GameManager.Instance.GameOver(true);
				}
                break;
            case ParkingType.ParkInAreaWithIndicator:
                // The bar appears only above 25. Winning also needs the car mostly stopped, so
                // crossing the spot at speed does not count.
                if (!gameEnd && totalAcc > 25)
                {
                    GuiManager.Instance.ShowProgressBar(CarController.Instance.GetCurrentSpeed(true), totalAcc, CarController.Instance.accelValue != 0);
                    if (totalAcc >= winAcc && CarController.Instance.MostlyStopped()){
                        gameEnd = true;
                        missionResult.text = "Level completed!";
                        GameManager.Instance.GameOver(true);
                    }
                }
                else
                {
                    GuiManager.Instance.HideProgressBar();
                }
                break;
            default:
				break;
		}
	}

	public bool TryToCheckPoint(Transform checkpoint){
		// Only the expected next checkpoint advances; any other returns false. Requires
		// checkpointIdx below the count.
		if(checkpoints[checkpointIdx] == checkpoint){
			checkpointIdx++;
			if(checkpointIdx == checkpoints.Count){
				canPark = true;
				parkingAreaCenter.gameObject.SetActive(true);
			}else{
				checkpoints [checkpointIdx].gameObject.SetActive (true);
			}			
			return true;
		}
		return false;
	}
	/// <summary>
	/// Steps back one checkpoint and disables parking until it is passed again; a finish line stays open.
	/// </summary>
	public void BackOneCheckpoint(){
		if (checkpointIdx == checkpoints.Count) {
			checkpointIdx--;
			checkpoints [checkpointIdx].gameObject.SetActive (true);
		} else {
			// At index 0 the clamp keeps the first checkpoint, so it is hidden and immediately
			// shown again.
			checkpoints [checkpointIdx].gameObject.SetActive (false);
			checkpointIdx = Mathf.Clamp(checkpointIdx - 1, 0, checkpoints.Count);
			checkpoints [checkpointIdx].gameObject.SetActive (true);
		}
		canPark = parkingType == ParkingType.FinishLine;
	}
	/// <summary>
	/// Gives the checkpoint to pass next; checkpointIdx must be below the count.
	/// </summary>
	public Transform CurrentCheckpoint(){
		return checkpoints [checkpointIdx].transform;
	}
    Vector3 areaPosition { get { return new Vector3(parkingAreaCenter.position.x, 0f, parkingAreaCenter.position.z); } }
    Text missionResult { get { return GuiManager.Instance.missionResult.GetComponent<Text>(); } }
}
