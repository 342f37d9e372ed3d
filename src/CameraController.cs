using UnityEngine;

/// <summary>
/// Follows the spawned car every LateUpdate from the place that the camera type names. The
/// rotation turns the view about the car's up axis: 180 looks back, 0 ahead.
/// </summary>
public class CameraController : SingletonBehaviour<CameraController> {
  public enum CameraType { BehindCar, FrontOfCar, InsideCar }

  public CameraType cameraType;
  public float distance = 6;
  public float height = 2.5f;

  float rotation;

  public void SetCamType( CameraType type ) {
    cameraType = type;
  }

  public void SetCamRotation( float angle ) {
    rotation = angle;
  }

  void LateUpdate () {
    VehicleManager vm = VehicleManager.Instance;
    if( !vm || !vm.vp ) return;

    Transform car = vm.vp.transform;
    Quaternion turn = Quaternion.AngleAxis( rotation, car.up );

    switch( cameraType ) {
      case CameraType.BehindCar:
        // Turned with the view, so at 180 it stands ahead of the car and looks back at it.
        transform.position = car.position + turn * ( -car.forward * distance ) + car.up * height;
        transform.LookAt( car );
        break;
      case CameraType.FrontOfCar:
        Place( vm.frontCar, turn );
        break;
      case CameraType.InsideCar:
        Place( vm.InCar, turn );
        break;
    }
  }

  void Place( Transform point, Quaternion turn ) {
    if( !point ) return;

    transform.position = point.position;
    transform.rotation = turn * point.rotation;
  }
}
