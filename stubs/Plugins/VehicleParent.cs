// Stands in for VehicleParent, the root component of the vehicle physics plug-in, which
// VehicleManager looks up on the spawned car. The scripts use only its transform; the car is
// driven by CarController.
using UnityEngine;

public class VehicleParent : MonoBehaviour
{
}
