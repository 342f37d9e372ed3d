/*
 * Drives an on-screen steering wheel image from pointer input and turns its rotation into a
 * steering value. InitComponents adds a CanvasGroup and an EventTrigger to the image and routes
 * press, drag and release to PressEvent, DragEvent and ReleaseEvent. Those handlers measure the
 * pointer's angle around the wheel's screen centre and accumulate the change into wheelAngle.
 * Update turns the wheel back toward zero while it is not held and rotates the image to match.
 * GetValue divides the angle by the maximum and caps the result by the selected car's speed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SteeringWheel : MonoBehaviour {
  public Image steeringWheelImage;
  /// <summary>
  /// Degrees in either direction: DragEvent clamps wheelAngle to this range and GetValue divides by
  /// it, so a full turn maps to plus or minus 1 before the car cap.
  /// </summary>
  public float maximumSteeringAngle = 500;
  /// <summary>
  /// Degrees per second that the wheel moves back toward centre while it is not held.
  /// </summary>
  public float wheelReleasedSpeed = 250;

  [Range(0, 1)] public float alpha = 0.5f;
  public bool interactable = true;

  RectTransform rectT;
  /// <summary>
  /// Screen-space centre of the wheel, recomputed only in OnEnable.
  /// </summary>
  Vector2 centerPoint;

  public Text debugText;

  float wheelAngle;
  /// <summary>
  /// Pointer angle from the last press or drag, kept so that each drag can be turned into a change
  /// in angle.
  /// </summary>
  float wheelPrevAngle;
  bool wheelBeingHeld;

  CanvasGroup canvasGroup;

  float theValue;

  private CarData carData {
    get { return GameManager.Instance.carDatas[ GameManager.Instance.SelectedCar ]; }
  }



  public float GetValue() {

    // Once the game has ended, the wheel reports no steering whatever its angle.
    if( GameManager.Instance.gameEnd ) return 0;


    // Example: with a maximum of 500 and an angle of 250 the ratio is 0.5; if the car's speed is
    // 0.4, the value is capped to 0.4.
    theValue = wheelAngle / maximumSteeringAngle;

    if( theValue > carData.speed )
      theValue = carData.speed;
    else if( theValue < -carData.speed )
      theValue = -carData.speed;



    return theValue;
  }
  public float GetAngle () {
    return wheelAngle;
  }

  void OnEnable () {
    // The centre is computed from the layout at enable time; later moves of the image are not seen
    // until the wheel is enabled again.
    rectT = steeringWheelImage.rectTransform;
    UpdateRect();
  }

  void Start() {
    // These static event subscriptions are removed in OnDestroy, so the events stop calling Reset
    // on a destroyed wheel.
    GameManager.OnGameResume += Reset;
    GameManager.OnShowUseCrashProtection += Reset;
    GameManager.OnShowBuyCrashProtection += Reset;

    InitComponents ();
  }

  void OnDestroy() {
    GameManager.OnGameResume -= Reset;
    GameManager.OnShowUseCrashProtection -= Reset;
    GameManager.OnShowBuyCrashProtection -= Reset;
  }

  // A release on a hidden panel never arrives, so a hidden control lets go.
  void OnDisable() {
    Reset();
  }

  void Update () {
    canvasGroup.interactable = interactable;

    if( !wheelBeingHeld && !Mathf.Approximately( 0, wheelAngle ) ) {
      // Example: at 250 degrees per second and 0.02 s per frame the wheel returns 5 degrees; if
      // less than one step remains, it snaps to 0 instead of overshooting.
      float deltaAngle = wheelReleasedSpeed * Time.deltaTime;
      if( Mathf.Abs( deltaAngle ) > Mathf.Abs( wheelAngle ) )
        wheelAngle = 0;
      else if( wheelAngle > 0 )
        wheelAngle -= deltaAngle;
      else
        wheelAngle += deltaAngle;
    }

    // Rotating about Vector3.back makes positive angles turn the image clockwise on screen.
    rectT.localEulerAngles = Vector3.back * wheelAngle;

    if( debugText ) {
      debugText.text = "Value: " + GetValue () + ", Angle: " + GetAngle ();
    }
  }

  void InitComponents () {
    canvasGroup = steeringWheelImage.gameObject.GetComponent<CanvasGroup>();
    if( canvasGroup == null ) canvasGroup = steeringWheelImage.gameObject.AddComponent<CanvasGroup>();
    canvasGroup.alpha = alpha;

    EventTrigger eventTrigger = steeringWheelImage.gameObject.GetComponent<EventTrigger>();
    if( eventTrigger == null ) eventTrigger = steeringWheelImage.gameObject.AddComponent<EventTrigger>();
    // A missing list is created; any entries already on the image are kept, and the three below
    // are appended.
    if( eventTrigger.triggers == null ) eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();

    EventTrigger.Entry entry = new EventTrigger.Entry(); // Pressed
    EventTrigger.TriggerEvent callback = new EventTrigger.TriggerEvent();
    UnityEngine.Events.UnityAction<BaseEventData> callbackFunction = new UnityEngine.Events.UnityAction<BaseEventData>(PressEvent);
    callback.AddListener(callbackFunction);
    entry.eventID = EventTriggerType.PointerDown;
    entry.callback = callback;
    eventTrigger.triggers.Add(entry);

    entry = new EventTrigger.Entry(); // Dragging
    callback = new EventTrigger.TriggerEvent();
    callbackFunction = new UnityEngine.Events.UnityAction<BaseEventData>(DragEvent);
    callback.AddListener(callbackFunction);
    entry.eventID = EventTriggerType.Drag;
    entry.callback = callback;
    eventTrigger.triggers.Add(entry);

    entry = new EventTrigger.Entry(); // Release
    callback = new EventTrigger.TriggerEvent();
    callbackFunction = new UnityEngine.Events.UnityAction<BaseEventData>(ReleaseEvent);
    callback.AddListener(callbackFunction);
    entry.eventID = EventTriggerType.PointerUp;
    entry.callback = callback;
    eventTrigger.triggers.Add(entry);
  }

  void UpdateRect () {
    var corners = new Vector3[4];
    rectT.GetWorldCorners( corners );

    for( int i = 0; i < 4; i++ ) {
      // A null camera converts points as for a screen space overlay canvas.
      corners[i] = RectTransformUtility.WorldToScreenPoint( null, corners[i] );
    }

    Vector3 bottomLeft = corners[0];
    Vector3 topRight = corners[2];
    float width = topRight.x - bottomLeft.x;
    float height = topRight.y - bottomLeft.y;
    Rect newRect = new Rect( bottomLeft.x, topRight.y, width, height );

    // The Rect's y is the top edge, so half the height is subtracted; corners at (100,50) and
    // (300,250) give a centre of (200,150).
    centerPoint = new Vector2( newRect.x + newRect.width * 0.5f, newRect.y - newRect.height * 0.5f );
  }

  public void PressEvent (BaseEventData eventData) {
    if( !interactable )
      return;

    canvasGroup.alpha = 1;
    Vector2 pointerPos = ( (PointerEventData) eventData ).position;
    wheelBeingHeld = true;
    // Vector2.Angle is unsigned, from 0 to 180 degrees from screen up; DragEvent decides the
    // direction from which side the pointer is on.
    wheelPrevAngle = Vector2.Angle( Vector2.up, pointerPos - centerPoint );
  }

  public void DragEvent (BaseEventData eventData) {
    if( !interactable )
      return;

    Vector2 pointerPos = ( (PointerEventData) eventData ).position;
    float currentAngle = Vector2.Angle( Vector2.up, pointerPos - centerPoint );

    // Moves within 20 pixels of the centre turn nothing, but still update the stored angle below.
    if( Vector2.Distance( pointerPos, centerPoint ) > 20 ) {
      // On the left half the sign is flipped: moving the pointer from straight up (0) to the left
      // (90) turns the wheel to -90.
      if( pointerPos.x > centerPoint.x )
        wheelAngle += ( currentAngle - wheelPrevAngle );
      else
        wheelAngle -= ( currentAngle - wheelPrevAngle );
    }

    wheelAngle = Mathf.Clamp( wheelAngle, -maximumSteeringAngle, maximumSteeringAngle );

    wheelPrevAngle = currentAngle;
  }

  public void ReleaseEvent (BaseEventData eventData) {
    // A release is still handled when not interactable if the wheel was held, so the wheel cannot
    // stay held.
    if( !interactable && !wheelBeingHeld )
      return;

    canvasGroup.alpha = alpha;
    // The final pointer position is applied as one last drag before the wheel is released.
    DragEvent( eventData );

    wheelBeingHeld = false;
  }

  /// <summary>
  /// Called on resume, on the crash protection prompts and when hidden. It centers the wheel at once, with no
  /// return animation.
  /// </summary>
  public void Reset () {
    canvasGroup.alpha = alpha;
    wheelBeingHeld = false;
    wheelAngle = 0;
  }
}
