/*
 * Trigger volume that tells ParkingManager whether a collider on one of castMask's layers is
 * inside it. Stay sets the flag on each physics step and exit clears it.
 */
using UnityEngine;

public class ParkingArea : MonoBehaviour{

	public LayerMask castMask;

	void OnTriggerExit(Collider other){
        // Tests the collider's layer bit against the mask; for example, layer 8 passes only if bit
        // 256 is set in castMask.
        if ((castMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer){
            ParkingManager.Instance.playerInParkingArea = false;
        }
	}
	void OnTriggerStay(Collider other){
        if ((castMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer){
            ParkingManager.Instance.playerInParkingArea = true;
        }
	}

}
