/*
 * Turns a held on-screen button into a value that ramps toward returnValue while pressed and back
 * to 0 when released, at one unit per second. InitComponents adds a CanvasGroup and an
 * EventTrigger to the image, clears any existing triggers, and wires pointer down and up to
 * PressEvent and ReleaseEvent. Those two handlers only set buttonBeingHeld and the alpha. Update
 * does all the ramping, and GetValue caps the result by the selected car's speed. Resume and crash
 * protection events, as well as disabling, call Reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TouchButton : MonoBehaviour {
  public Image touchButtonImage;
  /// <summary>
  /// Target while held; its sign sets the ramp direction, and with 0 holding the button moves
  /// nothing.
  /// </summary>
  public float returnValue = 1;

  [Range(0, 1)] public float alpha = 0.5f;
  public bool interactable = true;

  public Text debugText;

  CanvasGroup canvasGroup;

  bool buttonBeingHeld;

  float theValue;

  private CarData carData {
    get { return GameManager.Instance.carDatas[ GameManager.Instance.SelectedCar ]; }
  }



  /// <summary>
  /// The cap is written back into theValue, so after a call the ramp continues from the capped
  /// value.
  /// </summary>
  public float GetValue() {


    if( theValue > carData.speed )
      theValue = carData.speed;
    else if( theValue < -carData.speed )
      theValue = -carData.speed;

    return theValue;
  }



  void Start () {
		GameManager.OnGameResume += Reset;
    GameManager.OnShowUseCrashProtection += Reset;
    GameManager.OnShowBuyCrashProtection += Reset;

    InitComponents();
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

    // Example: with returnValue 1 the value rises by deltaTime each frame, reaches 1 after about
    // one second, and is then held there.
    if( buttonBeingHeld && !Mathf.Approximately( returnValue, theValue ) ) {

      if( returnValue > 0 ) {
        theValue += Time.deltaTime;

        if( theValue > returnValue )
          theValue = returnValue;
      }

      else if( returnValue < 0 ) {
        theValue -= Time.deltaTime;

        if( theValue < returnValue )
          theValue = returnValue;
      }
    }

    else if( !buttonBeingHeld && !Mathf.Approximately( 0, theValue ) ) {

      // After release the value decays toward 0 at the same rate and stops at 0 rather than
      // crossing it.
      if( theValue > 0 ) {
        theValue -= Time.deltaTime;

        if( theValue < 0 )
          theValue = 0;
      }

      else if( theValue < 0 ) {
        theValue += Time.deltaTime;

        if( theValue > 0 )
          theValue = 0;
      }
    }

    if (debugText) {
      debugText.text = "Value: " + GetValue ();
    }
  }

  void InitComponents () {
    canvasGroup = touchButtonImage.gameObject.GetComponent<CanvasGroup>();
    if( canvasGroup == null ) canvasGroup = touchButtonImage.gameObject.AddComponent<CanvasGroup>();
    canvasGroup.alpha = alpha;

    EventTrigger eventTrigger = touchButtonImage.gameObject.GetComponent<EventTrigger>();
    if( eventTrigger == null ) eventTrigger = touchButtonImage.gameObject.AddComponent<EventTrigger>();
    // A missing list is created and an existing one is cleared, so only the two entries below
    // remain on the image.
    if( eventTrigger.triggers == null ) eventTrigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
    else eventTrigger.triggers.Clear();

    EventTrigger.Entry entry = new EventTrigger.Entry(); // Pressed
    EventTrigger.TriggerEvent callback = new EventTrigger.TriggerEvent();
    UnityEngine.Events.UnityAction<BaseEventData> callbackFunction = new UnityEngine.Events.UnityAction<BaseEventData>(PressEvent);
    callback.AddListener(callbackFunction);
    entry.eventID = EventTriggerType.PointerDown;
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

  public void PressEvent (BaseEventData eventData) {
    if( !interactable )
      return;

    canvasGroup.alpha = 1;
    buttonBeingHeld = true;
  }

  public void ReleaseEvent (BaseEventData eventData) {
    // A release still counts when not interactable if the button was held, so the button cannot
    // stay pressed.
    if( !interactable && !buttonBeingHeld )
      return;

    canvasGroup.alpha = alpha;
    buttonBeingHeld = false;
  }

  /// <summary>
  /// Called on resume, on the crash protection prompts and when hidden. It drops the value to 0 at once.
  /// </summary>
  public void Reset () {
    canvasGroup.alpha = alpha;
    buttonBeingHeld = false;
    theValue = 0;
  }
}
