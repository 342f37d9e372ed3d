using UnityEngine;

/// <summary>
/// Drives the car from the controls that GuiManager shows, through the rigidbody's velocity. It
/// sits on the car's game prefab, so the car's trigger and collision messages reach it.
/// </summary>
public class CarController : SingletonBehaviour<CarController> {
  // Metres per second at a full accelerator (value 1); a car's speed caps the accelerator below 1.
  const float topSpeed = 15;
  const float reverseSpeed = 5;
  // Metres per second, gained or lost each second.
  const float acceleration = 5;
  const float braking = 10;
  const float rolling = 3;
  // Degrees turned for each metre driven at full steering and turning 1.
  const float turnPerMetre = 10;
  const float climbSpeed = 3;
  const float stoppedSpeed = 0.3f;
  // Metres above the starting height that still count as flying.
  const float landedHeight = 0.01f;

  public float flyingHeight = 5;
  public float accelValue;

  // Along the car's forward direction; below zero it drives backward.
  float speed;
  float startHeight;
  // The height that the fly toggle asks for: the flying height, or back to the start.
  bool flyUp;
  bool crashed;

  Rigidbody rb { get { return VehicleManager.Instance.rb; } }

  // From the fly toggle until the car is back down at its starting height.
  public bool flying {
    get { return flyUp || transform.position.y > startHeight + landedHeight; }
  }

  CarData carData {
    get { return GameManager.Instance.carDatas[ GameManager.Instance.SelectedCar ]; }
  }

  void Start () {
    GameManager.OnGameResume += OnGameResume;

    startHeight = transform.position.y;
    if( VehicleManager.Instance.centerOfMass )
      rb.centerOfMass = VehicleManager.Instance.centerOfMass.localPosition;
  }

  void OnDestroy () {
    GameManager.OnGameResume -= OnGameResume;
  }

  void Update () {
    GameManager gm = GameManager.Instance;
    if( gm.gamePause || gm.gameEnd || gm.showContinue ) {
      speed = 0;
      rb.velocity = Vector3.zero;
      return;
    }

    GuiManager gui = GuiManager.Instance;
    accelValue = gui.accelButton.GetValue();
    float brake = Mathf.Abs( gui.brakeButton.GetValue() );
    float steer;
    switch( gm.SelectedControlType ) {
      case GameManager.ControlType.SteeringWheel:
        steer = gui.steeringWheel.GetValue();
        break;
      case GameManager.ControlType.Tilt:
        steer = gui.tiltInput.GetValue();
        break;
      default:
        steer = gui.turnLeftButton.GetValue() + gui.turnRightButton.GetValue();
        break;
    }

    // The brake slows the car first and then, once it stands, drives it backward.
    if( accelValue > 0 )
      speed = Mathf.MoveTowards( speed, topSpeed * accelValue, acceleration * Time.deltaTime );
    else if( brake > 0 )
      speed = Mathf.MoveTowards( speed, -reverseSpeed * brake, ( speed > 0 ? braking : acceleration ) * Time.deltaTime );
    else
      speed = Mathf.MoveTowards( speed, 0, rolling * Time.deltaTime );

    // Turns by the distance driven, so a standing car does not turn and a reversing one turns the
    // other way.
    transform.Rotate( new Vector3( 0, steer * carData.turning * turnPerMetre * speed * Time.deltaTime, 0 ) );

    // Climbs to the flying height while flying, and otherwise goes back to the starting height.
    // Time stands still (deltaTime 0) in the tutorial, and then the car does not climb.
    float climb = 0;
    if( Time.deltaTime > 0 ) {
      float targetHeight = flyUp ? startHeight + flyingHeight : startHeight;
      climb = Mathf.Clamp( ( targetHeight - transform.position.y ) / Time.deltaTime, -climbSpeed, climbSpeed );
    }

    rb.velocity = transform.forward * speed + Vector3.up * climb;
  }

  void OnTriggerEnter( Collider other ) {
    ParkingManager pm = ParkingManager.Instance;
    // Once every checkpoint is passed there is none left to try, and a passed one may be entered
    // again when driving back.
    if( other.tag == pm.checkpointTag && pm.checkpointIdx < pm.checkpoints.Count )
      pm.TryToCheckPoint( other.transform );
  }

  void OnCollisionEnter( Collision collision ) {
    if( GameManager.Instance.gameEnd ) return;

    crashed = true;
    speed = 0;
    rb.velocity = Vector3.zero;
    GameManager.Instance.ShowContinue();
  }

  /// <summary>
  /// After a crash, puts the car back at the last checkpoint passed, or at the spawn point. A
  /// resume after a pause leaves it where it is.
  /// </summary>
  void OnGameResume () {
    if( !crashed ) return;
    crashed = false;

    speed = 0;
    rb.velocity = Vector3.zero;

    ParkingManager pm = ParkingManager.Instance;
    if( pm.checkpointIdx > 0 ) {
      pm.BackOneCheckpoint();
      transform.position = pm.CurrentCheckpoint().position;
      transform.rotation = pm.CurrentCheckpoint().rotation;
    } else {
      Transform spawnPoint = VehicleManager.Instance.spawnPoint;
      transform.position = spawnPoint.position + VehicleManager.Instance.spawnPointOffset;
      transform.rotation = spawnPoint.rotation;
    }
  }

  public bool MostlyStopped() {
    return Mathf.Abs( speed ) < stoppedSpeed;
  }

  /// <summary>
  /// The speed as whole km/h, or mph when kmh is false.
  /// </summary>
  public string GetCurrentSpeed( bool kmh ) {
    float metresPerSecond = Mathf.Abs( speed );
    return kmh ? (int)( metresPerSecond * 3.6f ) + " km/h" : (int)( metresPerSecond * 2.237f ) + " mph";
  }

  public void ToggleFlyMode() {
    flyUp = !flyUp;
  }
}
