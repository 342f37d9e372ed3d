/*
 * Runs the game's menus and in-game UI on a single object that survives scene loads, and sets
 * itself up for each scene by build index: 0 is the menu, the last index in build settings is the
 * loading screen, and any other index is a playable level. Panels are tracked on a stack and shown
 * or hidden by a short scale animation coroutine. One-shot callbacks let a caller run work once a
 * panel has finished opening or closing. Button handlers read and write selections and settings on
 * GameManager, start purchases through PaymentManager, and reach the loading scene after setting
 * Loader.levelToLoad. Update moves the menu cars, rotates the credit texts and runs the
 * crash-protection countdown, all timed from the shared lastTime field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;

public class GuiManager : SingletonBehaviour<GuiManager>
{
	public Text debugText;

	[Header("All Panels")]
	public GameObject panelMenu;
	public GameObject panelChooseCar;
	public GameObject panelChooseMode;
	public GameObject panelChooseLevel;
	public GameObject panelShop;
	public GameObject panelOptions;
	public GameObject panelGame;
	public GameObject panelPause;
	public GameObject panelSummary;
	public GameObject panelUseCrashProtection;
	public GameObject panelBuyCrashProtection;
	public GameObject panelLoading;
	public GameObject panelCredits;
	public GameObject panelTutorial;
	/// <summary>
	/// Awake hides every one of these buttons, and nothing in this class shows them again.
	/// </summary>
	public GameObject[] restorePuchasesButtons;

	[Header("Panel - Choose Car")]
	public List<GameObject> cars;
	public Text carNumberText;
	public Text carNameText;
	public Text carStarText;
	public Text chooseCarButtonText;
	public RectTransform carSpeedImage;
	public RectTransform carTurningImage;
	public RectTransform carDifficultyimage;
	public GameObject carLock;
	public GameObject nextCarButton;
	public GameObject prevCarButton;
	public GameObject unlockAllCarsButton;
	/// <summary>
	/// A car that has just been shown is placed at startPosition facing stopPosition; Update then
	/// eases the selected car toward parkPosition and every other car toward stopPosition.
	/// </summary>
	public Vector3 startPosition = new Vector3(0, 0, -50);
	public Vector3 parkPosition = new Vector3(0, 0, 0);
	public Vector3 stopPosition = new Vector3(0, 0, 50);
	/// <summary>
	/// Index of the car being browsed; it wraps within 0..NumberOfCars-1 and becomes
	/// GameManager.SelectedCar only when it is confirmed while unlocked.
	/// </summary>
	int currentCar;

	[Header("Panel - Choose Level")]
	public Transform[] levels;
	public GameObject nextLocationButton;
	public GameObject prevLocationButton;
	public Button unlockAllLevelButton;
	/// <summary>
	/// Location browsed on the level panel; it is read from GameManager when the menu loads and
	/// written back only when a level is started.
	/// </summary>
	int currentLocation;

	[Header("Panel - Game")]
	public Text missionText;
	public Text levelText;
	public Text warningText;
	public Text speedText;
	public Text progressText;
	public Image progressImage;
	public GameObject missionResult;
	public TouchButton turnLeftButton;
	public TouchButton turnRightButton;
	public TouchButton accelButton;
	public TouchButton brakeButton;
	public SteeringWheel steeringWheel;
	public TiltInput tiltInput;

	public GameObject[] mirrors;

	[Header("Panel - Summary")]
	public Text missionNameText;
	public Text missionResultText;
	public Text targetTimeText;
	public Text yourTimeText;
	public Text yourBestTimeText;
	public Text scoreText;
	public GameObject[] starImages;

	[Header("Panel - Buy & Use Crash Protection")]
	public int startCounter = 5;
	public Text buyCounterText;
	public Text useCounterText;
	public Text yourProtectionText;
	public Text packCrashProtections1Text;
	public Text packCrashProtections2Text;
	/// <summary>
	/// Shared by both crash-protection panels; each Enter method resets it, and Update decrements
	/// it once per second.
	/// </summary>
	int counter;

	[Header("Panel - Credits")]
	public GameObject[] creditTexts;
	/// <summary>
	/// Next Time.time at which Update acts, shared by the credits rotation (3 s steps) and the
	/// crash-protection countdown (1 s steps); each entry point sets it to now so the first step
	/// happens on the next frame.
	/// </summary>
	float lastTime;
	int currentCredit;

	[Header("Sounds")]
	AudioSource buttonSound;
	public AudioClip buttonClip;
	AudioSource starSound;
	public AudioClip[] starClips;

	/// <summary>
	/// The top entry is the panel currently shown; back navigation pops it and shows the panel
	/// beneath it again.
	/// </summary>
	Stack<GameObject> panelStack = new Stack<GameObject>();
	/// <summary>
	/// One-shot callbacks: AnimatePanel calls them when an opening or closing animation ends and
	/// then clears them, so a handler added with += runs once, for the next panel to finish.
	/// </summary>
	Action OnPanelOpened;
	Action OnPanelClosed;
	/// <summary>
	/// Raised at the end of UpdateControlType, after the on-screen controls have been switched.
	/// </summary>
	public static Action OnAfterUpdateControlType;

	void Awake()
	{
		// Only the first instance sets itself up and survives scene loads; any later copy destroys
		// itself at once, so the GameManager subscriptions and toggle listeners are added just
		// once.
		if (!objCreated) {
			objCreated = true;
			DontDestroyOnLoad(gameObject);

			GameManager.OnGamePause += EnterPause;
			GameManager.OnGameResume += EnterGame;
			GameManager.OnGameOver += EnterSummary;
			GameManager.OnShowBuyCrashProtection += EnterBuyCrashProtection;
			GameManager.OnShowUseCrashProtection += EnterUseCrashProtection;

			// Listeners go on both the options and pause panels, so either panel can change sound
			// and control settings.
			RegisterAllToggles(panelOptions);
			RegisterAllToggles(panelPause);

			if (buttonSound == null) {
				buttonSound = gameObject.AddComponent<AudioSource>();
			}
			buttonSound.loop = false;
			buttonSound.playOnAwake = false;
			buttonSound.volume = GameManager.Instance.sfxVolume;
			// Both sources take the SFX volume as it is when this first instance wakes.
			buttonSound.clip = buttonClip;

			if (starSound == null) {
				starSound = gameObject.AddComponent<AudioSource>();
			}
			starSound.loop = false;
			starSound.playOnAwake = false;
			starSound.volume = GameManager.Instance.sfxVolume;

			// With only one car or one location, the browse arrows (and the unlock-all-cars
			// button) are hidden, since cycling would have nothing else to show.
			if (GameManager.Instance.NumberOfCars == 1) {
				nextCarButton.SetActive(false);
				prevCarButton.SetActive(false);
				unlockAllCarsButton.SetActive(false);
			}

			if (GameManager.Instance.NumberOfLocations == 1) {
				nextLocationButton.SetActive(false);
				prevLocationButton.SetActive(false);
			}

			foreach (GameObject btn in restorePuchasesButtons) {
				btn.SetActive(false);
			}
		}
		else {
			DestroyImmediate(gameObject);
		}
	}

	/// <summary>
	/// Static, so it persists across scene loads and every later instance's Awake sees it as
	/// already set.
	/// </summary>
	static bool objCreated = false;

	void Start()
	{
		// Applies the per-scene setup to the scene that is active when this object first starts,
		// since no load event comes for it.
		OnLevelWasLoaded(SceneManager.GetActiveScene().buildIndex);
	}

	void Update()
	{
		int level = SceneManager.GetActiveScene().buildIndex;

		// Build index picks the mode: 0 is the menu, the last build index is the loading scene,
		// and anything else is a level.
		if (level == 0) {
			for (int i = 0; i < cars.Count; i++) {
				Transform car = cars[i].transform;
				if (i == currentCar) {
					// Lerp by a per-frame fraction gives an ease-out: at 60 fps the selected car
					// covers about 3.3% of its remaining distance each frame, while the other cars
					// drift away four times slower.
					car.localPosition = Vector3.Lerp(car.localPosition, parkPosition, Time.deltaTime * 2);
				}
				else {
					car.localPosition = Vector3.Lerp(car.localPosition, stopPosition, Time.deltaTime / 2);
				}
			}

			// Lock icon and button label follow the browsed car each frame, so they update as soon
			// as a purchase unlocks it.
			carLock.SetActive(!GameManager.Instance.IsCarUnlock(currentCar));
			chooseCarButtonText.text = GameManager.Instance.IsCarUnlock(currentCar) ? 
																		 "Next" : "Unlock";

			// auto change credit text
			if (Time.time >= lastTime && panelCredits.activeSelf) {
				lastTime = Time.time + 3;
				// Every 3 seconds only the text at currentCredit is shown, then the index advances
				// and wraps; with three texts the order runs 0, 1, 2, 0.
				for (int i = 0; i < creditTexts.Length; i++) {
					if (i != currentCredit) {
						creditTexts[i].SetActive(false);
					}
					else {
						creditTexts[i].SetActive(true);
					}
				}

				currentCredit++;
				if (currentCredit >= creditTexts.Length) {
					currentCredit = 0;
				}
			}

		} else if (level != SceneManager.sceneCountInBuildSettings - 1) {
			// countdown
			if (Time.time >= lastTime && panelUseCrashProtection.activeSelf) {
				// Each second the open panel shows counter and then decrements it; the level fails
				// on the tick that shows a negative value. With startCounter 5 the text reads 5,
				// 4, 3, 2, 1, 0, -1, and CloseContinue runs about six seconds after the first
				// tick.
				lastTime = Time.time + 1;

				useCounterText.text = counter + string.Empty;
				if (counter < 0) {
					CloseContinue();
				}
				counter--;
			}

			if (Time.time >= lastTime && panelBuyCrashProtection.activeSelf) {
				lastTime = Time.time + 1;

				buyCounterText.text = counter + string.Empty;
				if (counter < 0) {
					CloseContinue();
				}
				counter--;
			}
		}
	}

	void OnLevelWasLoaded(int level)
	{
		// Every scene load starts by hiding all panels instantly, without touching the stack.
		DeactiveAllPanels();

		if (level == 0) {
			Debug.Log("----- Menu -----");

			// Load cars
			currentCar = GameManager.Instance.SelectedCar;
			// Car instances left from an earlier menu visit are destroyed if still alive, then one
			// menu prefab per car is created at stopPosition; ShowCar moves the selected one to
			// startPosition so it drives in.
			foreach (GameObject obj in cars) {
				if (obj != null) {
					Destroy(obj);
				}
			}
			cars.Clear();
			for (int i = 0; i < GameManager.Instance.NumberOfCars; i++) {
				GameObject obj = Instantiate(GameManager.Instance.carDatas[i].menuPrefab,
													   stopPosition,
													   Quaternion.identity) as GameObject;
				cars.Add(obj);
			}
			ShowCar(currentCar);

			EnterMenu();

			currentLocation = GameManager.instance.SelectedLocation;
		}
		else if (level == SceneManager.sceneCountInBuildSettings - 1) {
			Debug.Log("----- Loading -----");
			panelLoading.SetActive(true);
			// Cleared so that back navigation in the next scene cannot return to panels from the
			// previous one.
			panelStack.Clear();
		}
		else {
			Debug.Log("----- Game -----");

			// Level scenes sit one build index above their 0-based level number (scene 1 is level
			// 0); if GameManager's selection disagrees, the build index wins.
			if (GameManager.Instance.selectedLevel + 1 != level) {
				GameManager.Instance.selectedLevel = level - 1;
			}
			int selectedLevel = GameManager.Instance.selectedLevel + 1;
			Timer.Instance.Reset();

			HideProgressBar();
			missionText.text = "MISSION " + selectedLevel;
			ShowLevelBar(selectedLevel);
			// The game panel is pushed before the tutorial, so dismissing the tutorial with back
			// returns to it.
			EnterGame();

			// Level 1 shows the tutorial, which freezes time; the level bar is then hidden by
			// OnTutorialTap instead of here.
			if (selectedLevel == 1) {
				EnterTutorial();
			} else {
				Invoke("HideLevelBar", 3);
			}
		}
	}

	void CloseContinue()
	{
		// Text is set before GameOver so it is already in place when the result is shown.
		missionResult.GetComponent<Text>().text = "Level failed!";
		GameManager.Instance.GameOver(false);
	}

	public void UseContinue()
	{
		// A value of -1 is displayed as "Unlimited" by EnterUseCrashProtection; the > 0 check
		// leaves -1 and 0 unchanged, and the game resumes in every case.
		if (GameManager.Instance.CrashProtectionFromMode > 0) {
			GameManager.Instance.CrashProtectionFromMode--;
		}
		GameManager.Instance.GameResume();
	}

	/// <summary>
	/// Show & hide panel effects
	/// </summary>
	IEnumerator AnimatePanel(GameObject panel, float duration, bool active)
	{
		// Scales the panel linearly in unscaled time, so it still animates while Time.timeScale is
		// 0 (the tutorial sets that). A missing panel or RectTransform ends the coroutine without
		// animating.
		if (panel == null) {
			yield break;
		}

		RectTransform rt = panel.GetComponent<RectTransform>();
		if (rt == null) {
			yield break;
		}

		// make sure always call OnPanelOpened, OnPanelClosed
		float startTime = Time.unscaledTime;
		// With the 0.15 s duration used by every caller, 0.06 s after the start the scale is 0.4
		// when opening and 0.6 when closing.
		float stopTime = Time.unscaledTime + duration;

		// if active == true, make UI smaller then goto Normal
		if (active) {
			// Activated before growing so it is visible during the animation; when closing it is
			// deactivated only after it has shrunk.
			panel.SetActive(active);
			rt.localScale = Vector3.zero;

			while (Time.unscaledTime < stopTime) {
				float value = (Time.unscaledTime - startTime) / duration;
				rt.localScale = new Vector3(value, value, value);
				yield return null;
			}
			// The loop stops before the value reaches 1, so the final scale is set exactly.
			rt.localScale = Vector3.one;

			// call OnPanelOpened event
			if (OnPanelOpened != null) {
				// Cleared after the call, so handlers added during a later Enter wait for that
				// panel's animation.
				OnPanelOpened();
				OnPanelOpened = null;
			}
		}
		// if active == false, make UI normal then goto smaller
		else {
			rt.localScale = Vector3.one;

			while (Time.unscaledTime < stopTime) {
				float value = (Time.unscaledTime - startTime) / duration;
				rt.localScale = new Vector3(1 - value, 1 - value, 1 - value);
				yield return null;
			}
			rt.localScale = Vector3.zero;
			panel.SetActive(active);

			// call OnPanelClose event
			if (OnPanelClosed != null) {
				OnPanelClosed();
				OnPanelClosed = null;
			}
		}
	}

	void ActivePanel(GameObject panel)
	{
		// A new panel is pushed; a panel already on the stack has everything above it popped, so
		// Menu→ChooseCar→ChooseMode→ChooseLevel followed by EnterMenu leaves only Menu.
		if (!panelStack.Contains(panel)) {
			panelStack.Push(panel);
		}
		else {
			while(!panelStack.Peek().Equals(panel)) {
				panelStack.Pop();
			}
		}
		StartCoroutine(AnimatePanel(panel, 0.15f, true));
	}

	void DeactivePanel(GameObject panel)
	{
		// Leaves the stack unchanged; only OnBackButtonClick pops before hiding.
		StartCoroutine(AnimatePanel(panel, 0.15f, false));
	}

	void DeactiveAllPanels()
	{
		// Instant and without animation, so no open or close callbacks fire.
		missionResult.SetActive(false);
		panelMenu.SetActive(false);
		panelChooseCar.SetActive(false);
		panelChooseMode.SetActive(false);
		panelChooseLevel.SetActive(false);
		panelShop.SetActive(false);
		panelOptions.SetActive(false);
		panelGame.SetActive(false);
		panelPause.SetActive(false);
		panelSummary.SetActive(false);
		panelUseCrashProtection.SetActive(false);
		panelBuyCrashProtection.SetActive(false);
		panelLoading.SetActive(false);
		panelCredits.SetActive(false);
		panelTutorial.SetActive(false);
	}

	/// <summary>
	/// Tick each button to show correct current setting
	/// </summary>
	void UpdateAllToggles(GameObject panel)
	{
		// Expects a fixed child hierarchy, which the options and pause panels share. Setting isOn
		// fires the listeners from RegisterAllToggles when the value changes, and they write the
		// same value back to GameManager.
		GameObject toggleBGM = panel.transform.Find("Image - Window/Image - Sounds/Toggle - BGM").gameObject;
		GameObject toggleSFX = panel.transform.Find("Image - Window/Image - Sounds/Toggle - SFX").gameObject;
		toggleBGM.GetComponent<Toggle>().isOn = GameManager.Instance.BgmOn;
		toggleSFX.GetComponent<Toggle>().isOn = GameManager.Instance.SfxOn;

		GameObject toggleButton = panel.transform.Find("Image - Window/Image - Controls/Toggle - Button").gameObject;
		GameObject toggleWheel  = panel.transform.Find("Image - Window/Image - Controls/Toggle - Wheel").gameObject;
		GameObject toggleTilt   = panel.transform.Find("Image - Window/Image - Controls/Toggle - Tilt").gameObject;

		// Only the selected control toggle is switched on here; the other two are left as they
		// are.
		switch (GameManager.Instance.SelectedControlType) {
			case GameManager.ControlType.Button :
				toggleButton.GetComponent<Toggle>().isOn = true;
				break;
			case GameManager.ControlType.SteeringWheel :
				toggleWheel.GetComponent<Toggle>().isOn = true;
				break;
			case GameManager.ControlType.Tilt :
				toggleTilt.GetComponent<Toggle>().isOn = true;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Register all event in different toggles
	/// </summary>
	void RegisterAllToggles(GameObject panel)
	{
		GameObject toggleBGM = panel.transform.Find("Image - Window/Image - Sounds/Toggle - BGM").gameObject;
		GameObject toggleSFX = panel.transform.Find("Image - Window/Image - Sounds/Toggle - SFX").gameObject;

		toggleBGM.GetComponent<Toggle>().onValueChanged.AddListener((val) =>
		{
			// SfxOn is checked before it is changed, so switching SFX off still clicks once and
			// switching it on is silent.
			if (GameManager.Instance.SfxOn) {
				buttonSound.Play();
			}
			GameManager.Instance.BgmOn = val;
		});

		toggleSFX.GetComponent<Toggle>().onValueChanged.AddListener((val) =>
		{
			if (GameManager.Instance.SfxOn) {
				buttonSound.Play();
			}
			GameManager.Instance.SfxOn = val;
		});

		GameObject toggleButton = panel.transform.Find("Image - Window/Image - Controls/Toggle - Button").gameObject;
		GameObject toggleWheel  = panel.transform.Find("Image - Window/Image - Controls/Toggle - Wheel").gameObject;
		GameObject toggleTilt   = panel.transform.Find("Image - Window/Image - Controls/Toggle - Tilt").gameObject;

		toggleButton.GetComponent<Toggle>().onValueChanged.AddListener((val) =>
		{
			// Acts only when a toggle is switched on, so a toggle going off as another comes on
			// does not change the setting.
			if (val) {
				if (GameManager.Instance.SfxOn) {
					buttonSound.Play();
				}
				GameManager.Instance.SelectedControlType = GameManager.ControlType.Button;
			}
		});
		toggleWheel.GetComponent<Toggle>().onValueChanged.AddListener((val) =>
		{
			if (val) {
				if (GameManager.Instance.SfxOn) {
					buttonSound.Play();
				}
				GameManager.Instance.SelectedControlType = GameManager.ControlType.SteeringWheel;
			}
		});
		toggleTilt.GetComponent<Toggle>().onValueChanged.AddListener((val) =>
		{
			if (val) {
				if (GameManager.Instance.SfxOn) {
					buttonSound.Play();
				}
				GameManager.Instance.SelectedControlType = GameManager.ControlType.Tilt;
			}
		});
	}

	void UpdateControlType()
	{
		GameObject gWheel = steeringWheel.gameObject;
		GameObject gLeftButton  = turnLeftButton.gameObject;
		GameObject gRightButton = turnRightButton.gameObject;
		GameObject gAccelButton = accelButton.gameObject;
		GameObject gBrakeButton = brakeButton.gameObject;
		GameObject gTilt   = tiltInput.gameObject;

		// turn off all control
		gWheel.SetActive(false);
		gLeftButton.SetActive(false);
		gRightButton.SetActive(false);
		gAccelButton.SetActive(false);
		gBrakeButton.SetActive(false);
		gTilt.SetActive(false);

		RectTransform rtBrakeButton = gBrakeButton.GetComponent<RectTransform>();
		rtBrakeButton.anchoredPosition = new Vector3(-115, 45, 0);
		rtBrakeButton.anchorMin = rtBrakeButton.anchorMax = new Vector2(1, 0);
		rtBrakeButton.pivot = new Vector2(0.5f, 0.5f);

		// turn on control type that has been selected
		switch (GameManager.Instance.SelectedControlType) {
			case GameManager.ControlType.Button :
				gLeftButton.SetActive(true);
				gRightButton.SetActive(true);
				gBrakeButton.SetActive(true);
				gAccelButton.SetActive(true);
				break;
			case GameManager.ControlType.SteeringWheel :
				gWheel.SetActive(true);
				gBrakeButton.SetActive(true);
				gAccelButton.SetActive(true);
				break;
			case GameManager.ControlType.Tilt :
				gBrakeButton.SetActive(true);
				// In tilt mode the brake button moves to the bottom-left anchor, 55 px in from the
				// left edge.
				rtBrakeButton.anchoredPosition = new Vector3(55, 45, 0);
				rtBrakeButton.anchorMin = rtBrakeButton.anchorMax = new Vector2(0, 0);
				rtBrakeButton.pivot = new Vector2(0.5f, 0.5f);
				gAccelButton.SetActive(true);
				gTilt.SetActive(true);
				break;
			default:
				break;
		}

		if (OnAfterUpdateControlType != null) {
			OnAfterUpdateControlType();
		}
	}

	/// <summary>
	/// Move to "Menu" panel
	/// </summary>
	public void EnterMenu()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			// The same pattern is used by each Enter method: the current top panel animates out
			// while the new panel is pushed and animates in, both at once.
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelMenu);
	}

	/// <summary>
	/// Move to "Choose Car" panel
	/// </summary>
	public void EnterChooseCar()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();	
		}

		// Ad shown only when an AdsManager instance exists.
		if (AdsManager.Instance) {
			AdsManager.Instance.ShowAd(AdsManager.AdPlacement.MainMenu);
		}

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelChooseCar);
	}

	void ShowCar(int index)
	{
		// Each time a car is shown it starts again from startPosition facing stopPosition, and
		// Update then eases it toward parkPosition.
		cars[index].transform.localPosition = startPosition;
		cars[index].transform.LookAt(stopPosition);
		// Stars are shown against three per level, so with 10 levels the text reads "x/30".
		carNumberText.text = "No." + (index + 1) + "/" + (GameManager.Instance.NumberOfCars);
		carStarText.text = GameManager.Instance.GetTotalStarForCar(index) + "/" + 
						   (GameManager.Instance.NumberOfLevels * 3);

		CarData info = GameManager.Instance.carDatas[index];
		carNameText.text = info.name;
		// Each stat bar's width is scaled by the car's value, so a speed of 0.5 draws that bar at
		// half its width.
		carSpeedImage.localScale = new Vector3(info.speed, 1, 1);
		carTurningImage.localScale = new Vector3(info.turning, 1, 1);
		carDifficultyimage.localScale = new Vector3(info.difficulty, 1, 1);

		// Uses currentCar rather than index; every caller passes currentCar.
		cars[currentCar].GetComponent<Animator>().SetBool("Fly", true);
	}

	/// <summary>
	/// Shared by both car arrows; a click within 1 second of the last accepted click is ignored.
	/// </summary>
	float lastClickTime;

	/// <summary>
	/// Choose next car
	/// </summary>
	public void OnNextCarButtonClick()
	{
		if (lastClickTime + 1f > Time.time) {
			return;
		}
		lastClickTime = Time.time;

		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		cars[currentCar].GetComponent<Animator>().SetBool("Fly", false);

		// Wraps past the last car back to 0; the previous-car handler wraps 0 to the last car.
		currentCar++;
		if (currentCar >= GameManager.Instance.NumberOfCars) {
			currentCar = 0;
		}

		ShowCar(currentCar);
	}

	/// <summary>
	/// Choose previous car
	/// </summary>
	public void OnPreviousCarButtonClick()
	{
		if (lastClickTime + 1f > Time.time) {
			return;
		}
		lastClickTime = Time.time;

		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		cars[currentCar].GetComponent<Animator>().SetBool("Fly", false);

		currentCar--;
		if (currentCar < 0) {
			currentCar = GameManager.Instance.NumberOfCars - 1;
		}

		ShowCar(currentCar);
	}

	/// <summary>
	/// Confirm to choose car then move to "Choose mode" or unlock car
	/// </summary>
	public void OnChooseCarButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		if (GameManager.Instance.IsCarUnlock(currentCar)) {
			GameManager.Instance.SelectedCar = currentCar;
			EnterChooseMode();
		}
		else {
			// Only locked cars 1 to 3 have a purchase product; any other index logs an error.
			switch (currentCar) {
				case 1 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockCar1);
					break;
				case 2 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockCar2);
					break;
				case 3 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockCar3);
					break;
				default :
					Debug.LogError(string.Format("Not found IAP for 'Car {0}'", currentCar));
					break;
			}
		}
	}

	public void OnUnlockAllCarsButtonClick()
	{
		PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockAllCars);
	}

	/// <summary>
	/// Move to "Choose Mode" panel
	/// </summary>
	public void EnterChooseMode()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelChooseMode);
	}

	/// <summary>
	/// Set current game mode to selected mode
	/// </summary>
	public void OnModeButtonClick(int mode)
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// A mode index that is out of range or locked goes to purchase, where 4 buys all modes and
		// 0 falls to the error log.
		if (mode < GameManager.Instance.NumberOfModes && 
			GameManager.Instance.IsModeUnlock(mode)) {
			GameManager.Instance.selectedMode = (GameManager.GameMode)mode;
			EnterChooseLevel();
		}
		else {
			switch (mode) {
				case 1 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockFunMode);
					break;
				case 2 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockKidsMode);
					break;
				case 3 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockInvincibleMode);
					break;
				case 4 :
					PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockAllModes);
					break;
				default :
					Debug.LogError(string.Format("Not found IAP for 'Mode {0}'", mode));
					break;
			}
		}
	}

	/// <summary>
	/// Move to "Choose Level" panel
	/// </summary>
	public void EnterChooseLevel()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		PrepareLevelSelection(currentLocation);
		ActivePanel(panelChooseLevel);
	}

	public void PrepareLevelSelection(int location)
	{
		foreach (Transform level in levels) {
			// Every map is hidden, then only the chosen location's map is shown.
			level.parent.gameObject.SetActive(false);
		}
		Transform mapLevel = levels[location];
		mapLevel.parent.gameObject.SetActive(true);

		// Level buttons are numbered within a location and offset by location, so with 12 levels
		// per location, child 3 of location 1 is level 15.
		int indexLevelOffset = location * GameManager.Instance.NumberOfLevelsPerLocation;
		for (int i = 0; i < mapLevel.childCount; i++) {
			mapLevel.GetChild(i).FindChild("Image - Lock").gameObject.SetActive(
				!GameManager.Instance.IsLevelUnlock(i + indexLevelOffset));
			
			Transform stars = mapLevel.GetChild(i).FindChild("Stars");
			int starValue = GameManager.Instance.GetLevelStar(i + indexLevelOffset);

			for (int j = 0; j < stars.childCount; j++) {
				// Star j lights when j < starValue, so a level rated 2 lights its first two stars.
				stars.GetChild(j).GetChild(0).gameObject.SetActive(j < starValue);
			}
		}

		unlockAllLevelButton.interactable = !GameManager.Instance.IsAllLevelsUnlock(location);
	}

	/// <summary>
	/// Set start level to seleted leve
	/// </summary>
	public void OnLevelButtonClick(int level)
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// The button's level is 1-based: GameManager stores it as level - 1, and the build index
		// of the level scene is the number itself. The loading scene (last build index) then loads
		// Loader.levelToLoad.
		if (GameManager.Instance.IsLevelUnlock(level - 1)) {
			GameManager.Instance.SelectedLocation = currentLocation;
			GameManager.Instance.selectedLevel = level - 1;
			Loader.levelToLoad = level;
			SceneManager.LoadScene(SceneManager.sceneCountInBuildSettings - 1);
		}
		else {
			BuyUnlockLocation(currentLocation);
		}
	}

	/// <summary>
	/// Unlock all levels of current location
	/// </summary>
	public void OnUnlockAllLevelsButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		BuyUnlockLocation(currentLocation);
	}

	void BuyUnlockLocation(int location)
	{
		// Only location 0 has an unlock product; other locations log an error.
		switch (location) {
			case 0 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockLocation0);
				break;
			default :
				Debug.LogError(string.Format("Not found IAP for 'Location {0}'", location));
				break;
		}
	}

	/// <summary>
	/// Choose next location
	/// </summary>
	public void OnNextLocationButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// Wraps past the last location to 0, and the previous-location handler wraps 0 to the
		// last; the view is rebuilt but GameManager is not updated until a level starts.
		currentLocation++;
		if (currentLocation >= GameManager.Instance.NumberOfLocations) {
			currentLocation = 0;
		}

		PrepareLevelSelection(currentLocation);
	}

	/// <summary>
	/// Choose previous location
	/// </summary>
	public void OnPreviousLocationButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		currentLocation--;
		if (currentLocation < 0) {
			currentLocation = GameManager.Instance.NumberOfLocations - 1;
		}

		PrepareLevelSelection(currentLocation);
	}

	/// <summary>
	/// Move to "Options" panel
	/// </summary>
	public void EnterOptions()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelOptions);
		UpdateAllToggles(panelOptions);
	}

	/// <summary>
	/// Move to "Shop" panel
	/// </summary>
	public void EnterShop()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelShop);
	}

	/// <summary>
	/// Reserve for shop system
	/// </summary>
	public void OnShopButtonClick(int id)
	{
		// Maps shop button ids 0 to 5 to products; any other id logs an error.
		switch (id) {
			case 0 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockFunMode);
				break;
			case 1 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockKidsMode);
				break;
			case 2 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockInvincibleMode);
				break;
			case 3 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlockAllModes);
				break;
			case 4 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.UnlimitedCrashProtections);
				break;
			case 5 :
				PaymentManager.Purchase(PaymentManager.ShopProduct.AdsRemover);
				break;
			default :
				Debug.LogError(string.Format("Not found IAP for 'Product {0}'", id));
				break;
		}
	}

	public void OnRestorePurchasesButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
	}

	/// <summary>
	/// Move to "Game" panel
	/// </summary>
	public void EnterGame()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}

		// Added before the panel opens, so the control layout is applied once the game panel has
		// finished opening.
		OnPanelOpened += UpdateControlType;
		ActivePanel(panelGame);
	}

	/// <summary>
	/// Game always has pause button at all the time
	/// </summary>
	public void OnPauseButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}

		// Game will change to pause state and move to "Pause" panel
		GameManager.Instance.GamePause();
	}

	/// <summary>
	/// Mirror button can adjust the orientation of the camera
	/// </summary>
	public void OnCameraRotationChange(float angle)
	{
		CameraController.Instance.SetCamRotation(angle);
	}

	/// <summary>
	/// Select Camera type
	/// </summary>
	public void OnCameraTypeChange(int type)
	{
		// The int from the button is cast directly, so it must match a CameraController.CameraType
		// value.
		CameraController.Instance.SetCamType((CameraController.CameraType)type);
	}

	/// <summary>
	/// Feed data to progress bar on top of panel
	/// </summary>
	public void ShowProgressBar(string speed, int progress, bool enginOn)
	{
		speedText.transform.parent.gameObject.SetActive(true);
		speedText.text = "Current Speed: " + speed;
		progressText.text = progress + "%";
		// Progress is a percentage: 45 shows "45%" and scales the bar to 0.45 of its width.
		progressImage.rectTransform.localScale = new Vector3(progress / 100f, 1, 1);
		warningText.gameObject.SetActive(enginOn);
	}

	/// <summary>
	/// Hide progress bar when transitioning between panels
	/// </summary>
	public void HideProgressBar()
	{
		speedText.transform.parent.gameObject.SetActive(false);
	}

	public void ShowMissionResult(bool win)
	{
		// Hides all panels instantly and leaves the panel stack as it is.
		DeactiveAllPanels();
		missionResult.SetActive(true);
	}

	public void HideMissionResult()
	{
		missionResult.SetActive(false);
	}

	public void ShowLevelBar(int level)
	{
		levelText.text = "LEVEL " + level;
		levelText.transform.parent.gameObject.SetActive(true);
	}

	public void HideLevelBar()
	{
		levelText.transform.parent.gameObject.SetActive(false);
	}

	public void OnFlyToggleButtonClick()
	{
		CarController.Instance.ToggleFlyMode();
	}

	/// <summary>
	/// Controled game stop
	/// </summary>
	public void EnterPause()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelPause);

		UpdateAllToggles(panelPause);
	}

	/// <summary>
	/// Continue game - return game mode
	/// </summary>
	public void OnResumeButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Game will change to join state and move to "Game" panel
		GameManager.Instance.GameResume();
	}

	public void EnterSummary(bool win)
	{
		int selectedLevel = GameManager.Instance.selectedLevel;
		missionNameText.text = "MISSION " + (selectedLevel + 1);

		float targetTime;
		// When there are fewer target times than levels, the last entry is used for every later
		// level.
		if (selectedLevel >= GameManager.Instance.TargetTimes.Length) {
			targetTime = GameManager.Instance.TargetTimes[GameManager.Instance.TargetTimes.Length - 1];
		}
		else {
			targetTime = GameManager.Instance.TargetTimes[selectedLevel];
		}
		// Shown as mm:ss from the TimeSpan's Minutes and Seconds parts, so 125.7 s shows "02:05"
		// and whole hours are left out.
		targetTimeText.text = TimeSpan.FromSeconds(targetTime).Minutes.ToString("00") + ":" +
							   TimeSpan.FromSeconds(targetTime).Seconds.ToString("00");

		float yourBestTime = GameManager.Instance.GetLevelTime(selectedLevel);
		yourBestTimeText.text = TimeSpan.FromSeconds(yourBestTime).Minutes.ToString("00") + ":" +
							   TimeSpan.FromSeconds(yourBestTime).Seconds.ToString("00");

		// Stars start hidden and appear one by one only after a win, through ShowStar.
		for (int i = 0; i < starImages.Length; i++) {
			starImages[i].SetActive(false);
		}
		if (win) {
			int star = Timer.Instance.currentStar;
			// Star count picks the message: 3, 2 and 1 get their own text, and anything else gets
			// "Not bad!".
			missionResultText.text = (star == 3) ? "Excellent job!" :
									 (star == 2) ? "Good job!"      :
									 (star == 1) ? "Well done!"		: "Not bad!";

			float currentTime = Timer.Instance.currentTime;
			yourTimeText.text = TimeSpan.FromSeconds(currentTime).Minutes.ToString("00") + ":" +
							   TimeSpan.FromSeconds(currentTime).Seconds.ToString("00");

			scoreText.text = Timer.Instance.CurrentScore + string.Empty;

			// start show up everything after panel opened
			OnPanelOpened += StartShowStar;
		}
		else {
			// A loss shows fixed zero values and no stars.
			missionResultText.text = "Failed!";
			yourTimeText.text = "00:00";
			scoreText.text = "0";
		}

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelSummary);
	}

	void StartShowStar()
	{
		// Runs only after the summary panel has finished opening, because EnterSummary adds it to
		// OnPanelOpened.
		StartCoroutine(ShowStar(Timer.Instance.currentStar, 1));
	}

	IEnumerator ShowStar(int stars, float delay)
	{
		// Waits in unscaled time, so it still runs if time is paused. With 3 stars and a 1 s
		// delay, the stars appear at 0, 1 and 2 seconds, each with its own clip from starClips.
		float waitTime = Time.unscaledTime + delay;

		for (int i = 0; i < stars; i++) {
			starImages[i].SetActive(true);

			if (GameManager.Instance.SfxOn) {
				starSound.clip = starClips[i];
				starSound.Play();
			}
			
			yield return new WaitUntil(() => Time.unscaledTime >= waitTime);
			waitTime = Time.unscaledTime + delay;
		}
	}

	/// <summary>
	/// Load Main menu level
	/// </summary>
	public void OnHomeButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Returns to the menu through the loading scene, which loads Loader.levelToLoad.
		Loader.levelToLoad = 0;
		SceneManager.LoadScene(SceneManager.sceneCountInBuildSettings - 1);
	}

	/// <summary>
	/// Move to "Choose level" panel
	/// </summary>
	public void OnLevelButtonClick()
	{
		// No-argument overload for the summary and pause panels: goes back to level selection
		// without loading a scene.
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		EnterChooseLevel();
	}

	/// <summary>
	/// Reload current level
	/// </summary>
	public void OnRestartButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Reloads the active level scene through the loading scene.
		Loader.levelToLoad = SceneManager.GetActiveScene().buildIndex;
		SceneManager.LoadScene(SceneManager.sceneCountInBuildSettings - 1);
	}

	/// <summary>
	/// Play next level
	/// </summary>
	public void OnContinueButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Next 0-based level wraps to 0 after the last one, and its location comes from integer
		// division: with 12 levels per location, level 12 is location 1.
		int selectedLevel = GameManager.instance.selectedLevel + 1;

		if (selectedLevel >= GameManager.Instance.NumberOfLevels) {
			selectedLevel = 0;
		}
		currentLocation = selectedLevel / GameManager.Instance.NumberOfLevelsPerLocation;

		if (GameManager.Instance.IsLevelUnlock(selectedLevel)) {
			GameManager.Instance.SelectedLocation = currentLocation;
			GameManager.Instance.selectedLevel = selectedLevel;

			// Scene build index is the 0-based level plus one.
			Loader.levelToLoad = selectedLevel + 1;
			SceneManager.LoadScene(SceneManager.sceneCountInBuildSettings - 1);
		}
		else {
			BuyUnlockLocation(currentLocation);
		}
	}

	public void EnterCredits()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelCredits);

		// First credit text is shown on the next frame; the rotation in Update then runs every 3
		// seconds while the panel is active.
		lastTime = Time.time;
		currentCredit = 0;
	}

	void EnterTutorial()
	{
		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelTutorial);
		// Freezes gameplay; AnimatePanel and ShowStar run on unscaled time, so the panel still
		// opens.
		Time.timeScale = 0;  
	}

	public void OnTutorialTap()
	{
		Time.timeScale = 1;
		// Invoke runs on scaled time, so it is scheduled only after time is restored and the level
		// bar hides 3 seconds after the tap.
		Invoke("HideLevelBar", 3);
		// Popping the tutorial returns to the game panel, and OnBackButtonClick reapplies the
		// control layout.
		OnBackButtonClick();
	}

	public void EnterUseCrashProtection()
	{
		// Starts the countdown that Update runs once per second while this panel is active.
		lastTime = Time.time;
		counter = startCounter;

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelUseCrashProtection);
		yourProtectionText.text = "Your Crash Protections: " +
									(GameManager.Instance.CrashProtectionFromMode == -1 ? "Unlimited" :
										GameManager.Instance.CrashProtectionFromMode + string.Empty);
	}

	public void OnNotNowButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Declining fails the level at once, without waiting for the countdown.
		CloseContinue();
	}

	public void OnUseItButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		UseContinue();
	}

	public void EnterBuyCrashProtection()
	{
		lastTime = Time.time;
		counter = startCounter;

		// Deactive current panel
		if (panelStack.Count > 0) {
			DeactivePanel(panelStack.Peek());
		}
		ActivePanel(panelBuyCrashProtection);

		// Shows each pack's size constant followed by its label on separate lines.
		packCrashProtections1Text.text = PaymentManager.PACK_CRASH_PROTECTIONS_1 + "\nCrash\nProtections\n\n";
		packCrashProtections2Text.text = PaymentManager.PACK_CRASH_PROTECTIONS_2 + "\nCrash\nProtections\n\n";
	}

	public void OnBuyPackCrashProtectionsButtonClick(int id)
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Set, not added, so it runs once; PaymentManager drops it if the offer is declined or fails.
		PaymentManager.OnAfterPurchased = UseContinue;

		switch (id) {
			case 0 :
				PaymentManager.Consume(PaymentManager.ShopProduct.PackCrashProtections1);
				break;
			case 1 :
				PaymentManager.Consume(PaymentManager.ShopProduct.PackCrashProtections2);
				break;
			default :
				Debug.LogError(string.Format("Not found IAP for 'Product {0}'", id));
				break;
		}
	}

	/// <summary>
	/// Return last panel in panel stack
	/// </summary>
	public void OnBackButtonClick()
	{
		if (GameManager.Instance.SfxOn) {
			buttonSound.Play();
		}
		// Pops and hides the current panel, then shows the panel now on top; ActivePanel leaves
		// the stack unchanged, since that panel is already the top.
		DeactivePanel(panelStack.Pop());

		// Level selection is rebuilt in case locks or stars changed since it was last drawn. The
		// game panel reapplies the control layout once it opens, in case the control type was
		// changed on the pause panel.
		if (panelStack.Peek() == panelChooseLevel) {
			PrepareLevelSelection(currentLocation);
		} 
		else if (panelStack.Peek() == panelGame) {
			OnPanelOpened += UpdateControlType;
		}
		ActivePanel(panelStack.Peek());
	}
}
