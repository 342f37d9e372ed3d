/*
 * Builds in code every object that the game's scenes hold. Menu makes the GameManager with its
 * four cars and then the whole GUI canvas, Level lays out one straight course with its level
 * manager, and Loading adds only the loader. The helpers stack on one another: Make creates an
 * object and parents it, UI puts a RectTransform first, and Label, Panel, Command and Touch build
 * UI pieces on top of that. Command also appends each button it makes, with its command string, to
 * the shared Buttons list. That list is internal, and the assembly attribute lets an assembly
 * named Tests read it. Car prefabs go through Host.Prefab, so they are assets kept out of the
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

/// <summary>
/// What each scene of the build holds, made in code as the editor would have saved it. Art and
/// sounds are blank placeholders. Build index 0 is the menu, 1 to 4 the levels, 5 the loading scene.
/// </summary>
static class Scenes
{
	/// <summary>
	/// Cars go on this layer in CarPrefab, and the parking area's cast mask in Level is 1 &lt;&lt;
	/// 8 = 256, so changing this one value moves both together.
	/// </summary>
	const int CarLayer = 8;

	/// <summary>
	/// The buttons that typed commands tap, each with its command: the GuiManager method that it
	/// calls, and the number that it passes.
	/// </summary>
	internal static readonly List<KeyValuePair<string, GameObject>> Buttons = new List<KeyValuePair<string, GameObject>>();

	/// <summary>
	/// The GameObject constructor adds the listed components in order, and a null parent leaves the
	/// object at the scene root, as every root here is made.
	/// </summary>
	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null) {
			go.transform.SetParent(parent);
		}
		return go;
	}

	// A UI object: its transform is a RectTransform.
	static GameObject UI(string name, Transform parent, params Type[] components)
	{
		// RectTransform goes first in the list so the object's transform is a RectTransform before
		// any UI component is added; for example UI("x", p, typeof(Button)) passes {
		// RectTransform, Button }.
		List<Type> types = new List<Type>(components);
		types.Insert(0, typeof(RectTransform));
		return Make(name, parent, types.ToArray());
	}

	/// <summary>
	/// The command is a method name, optionally followed by a space and one number, as in
	/// "OnShopButtonClick 3"; nothing here hooks it to the button's click. Entries are only ever
	/// appended, and a command may repeat: both Restore Purchases buttons share one, and six panels
	/// each add an "OnBackButtonClick".
	/// </summary>
	static GameObject Command(string name, Transform parent, string command)
	{
		GameObject button = UI(name, parent, typeof(Button));
		Buttons.Add(new KeyValuePair<string, GameObject>(command, button));
		return button;
	}

	static Text Label(string name, Transform parent, string text = "")
	{
		Text label = UI(name, parent, typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	static GameObject Panel(string name, Transform parent, string text = null)
	{
		GameObject panel = UI(name, parent);
		if (text != null) {
			// Substring(8) strips the eight characters of "Panel - ", so "Panel - Shop" gets a
			// child named "Text - Shop"; a name shorter than eight characters would throw here
			// when text is given.
			Label("Text - " + name.Substring(8), panel.transform, text);
		}
		// Every panel starts inactive, and its children with it, so a panel shows only once
		// something activates it.
		panel.SetActive(false);
		return panel;
	}

	/// <summary>
	/// The box collider is 2 wide, 1.5 high and 4 long. The empty child "frontCar" sits at z 2.5,
	/// just past the box's front face at z 2, with "com" at height 0.3 and "inCar" at 1.2.
	/// Host.Prefab then takes the car and its children out of the scene as an asset.
	/// </summary>
	static GameObject CarPrefab(string name)
	{
		GameObject car = Make(name, null, typeof(VehicleParent), typeof(Rigidbody), typeof(BoxCollider), typeof(CarController));
		car.layer = CarLayer;
		car.GetComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
		Make("com", car.transform).transform.localPosition = new Vector3(0, 0.3f, 0);
		Make("frontCar", car.transform).transform.localPosition = new Vector3(0, 1, 2.5f);
		Make("inCar", car.transform).transform.localPosition = new Vector3(0, 1.2f, 0.3f);
		return Host.Prefab(car);
	}

	public static void Menu()
	{
		GameObject root = Make("GameManager", null, typeof(GameManager), typeof(AdsManager));
		GameManager gm = root.GetComponent<GameManager>();
		string[] names = { "Rookie", "Sedan", "Sport", "Truck" };
		gm.carDatas = new CarData[names.Length];
		// Each step down the list adds 0.15 to speed, takes 0.2 from turning and adds 0.2 to
		// difficulty. Rookie (i = 0) has 0.5, 0.9 and 0.3, and Truck (i = 3) has 0.95, 0.3 and
		// 0.9. Each car gets a game prefab with physics and a menu prefab with only an Animator.
		for (int i = 0; i < names.Length; i++) {
			gm.carDatas[i] = new CarData {
				name = names[i],
				speed = 0.5f + 0.15f * i,
				turning = 0.9f - 0.2f * i,
				difficulty = 0.3f + 0.2f * i,
				gamePrefab = CarPrefab(names[i]),
				menuPrefab = Host.Prefab(Make(names[i] + " (Menu)", null, typeof(Animator)))
			};
		}
		// Four entries, 30 each, one for each level scene 1 to 4.
		gm.TargetTimes = new float[] { 30, 30, 30, 30 };
		gm.winClip = new AudioClip("win");
		gm.lostClip = new AudioClip("lost");
		gm.bgmClip = new AudioClip("bgm");
		Gui();
	}

	static void Gui()
	{
		// The object named Canvas carries only its RectTransform and GuiManager; every panel and
		// the mission result hang directly under it.
		GameObject canvas = UI("Canvas", null, typeof(GuiManager));
		GuiManager gui = canvas.GetComponent<GuiManager>();
		Transform c = canvas.transform;
		gui.debugText = Label("Text - Debug", c);
		gui.debugText.gameObject.SetActive(false);

		// Panels given text get a title label; the others hold only what the sections below add.
		gui.panelMenu = Panel("Panel - Menu", c, "CAR PARKING");
		gui.panelChooseCar = Panel("Panel - Choose Car", c);
		gui.panelChooseMode = Panel("Panel - Choose Mode", c);
		gui.panelChooseLevel = Panel("Panel - Choose Level", c);
		gui.panelShop = Panel("Panel - Shop", c, "Shop");
		gui.panelOptions = Panel("Panel - Options", c, "Options");
		gui.panelGame = Panel("Panel - Game", c);
		gui.panelPause = Panel("Panel - Pause", c, "Paused");
		gui.panelSummary = Panel("Panel - Summary", c);
		gui.panelUseCrashProtection = Panel("Panel - Use Crash Protection", c, "Crashed! Use a crash protection?");
		gui.panelBuyCrashProtection = Panel("Panel - Buy Crash Protection", c, "Crashed! Buy crash protections?");
		gui.panelLoading = Panel("Panel - Loading", c, "Loading...");
		gui.panelCredits = Panel("Panel - Credits", c);
		gui.panelTutorial = Panel("Panel - Tutorial", c, "Drive through the checkpoints and park. Tap to go on.");
		// The menu and the shop each get a restore button with the same command, and GuiManager
		// keeps both in one array.
		gui.restorePuchasesButtons = new GameObject[] {
			Command("Button - Restore Purchases", gui.panelMenu.transform, "OnRestorePurchasesButtonClick"),
			Command("Button - Restore Purchases", gui.panelShop.transform, "OnRestorePurchasesButtonClick")
		};
		Command("Button - Play", gui.panelMenu.transform, "EnterChooseCar");
		Command("Button - Options", gui.panelMenu.transform, "EnterOptions");
		Command("Button - Shop", gui.panelMenu.transform, "EnterShop");
		Command("Button - Credits", gui.panelMenu.transform, "EnterCredits");
		foreach (GameObject panel in new[] { gui.panelChooseCar, gui.panelChooseMode, gui.panelChooseLevel, gui.panelShop, gui.panelOptions, gui.panelCredits }) {
			Command("Button - Back", panel.transform, "OnBackButtonClick");
		}
		// i runs 0 to 5 inclusive, so the shop has six product buttons, "OnShopButtonClick 0" to
		// "OnShopButtonClick 5".
		for (int i = 0; i <= 5; i++) {
			Command("Button - Product " + i, gui.panelShop.transform, "OnShopButtonClick " + i);
		}
		Command("Button - Resume", gui.panelPause.transform, "OnResumeButtonClick");
		Command("Button - Tap", gui.panelTutorial.transform, "OnTutorialTap");
		// Options and pause each get their own copy of the sound and control toggles.
		Toggles(gui.panelOptions.transform);
		Toggles(gui.panelPause.transform);

		Transform p = gui.panelChooseCar.transform;
		// The car list starts empty; nothing here fills it.
		gui.cars = new List<GameObject>();
		gui.carNumberText = Label("Text - Number", p);
		gui.carNameText = Label("Text - Name", p);
		gui.carStarText = Label("Text - Stars", p);
		// The Choose button's caption is its child label, which GuiManager holds directly; the
		// button itself is registered under "OnChooseCarButtonClick".
		gui.chooseCarButtonText = Label("Text - Choose", Command("Button - Choose", p, "OnChooseCarButtonClick").transform);
		// The cast holds because UI always makes a RectTransform transform.
		gui.carSpeedImage = (RectTransform)UI("Image - Speed", p, typeof(Image)).transform;
		gui.carTurningImage = (RectTransform)UI("Image - Turning", p, typeof(Image)).transform;
		gui.carDifficultyimage = (RectTransform)UI("Image - Difficulty", p, typeof(Image)).transform;
		gui.carLock = UI("Image - Lock", p, typeof(Image));
		gui.nextCarButton = Command("Button - Next", p, "OnNextCarButtonClick");
		gui.prevCarButton = Command("Button - Previous", p, "OnPreviousCarButtonClick");
		gui.unlockAllCarsButton = Command("Button - Unlock All Cars", p, "OnUnlockAllCarsButtonClick");

		p = gui.panelChooseMode.transform;
		// Mode 0 is always open; buttons 1 to 3 are the other modes and 4 buys them all.
		for (int i = 0; i <= 4; i++) {
			GameObject button = Command("Button - Mode " + i, p, "OnModeButtonClick " + i);
			if (i > 0) {
				// Since i > 0, buttons 1 to 4 each get a ModeLock told its own number, the buy-all
				// button 4 included; button 0 gets none.
				UI("ModeLock", button.transform, typeof(Image), typeof(ModeLock)).GetComponent<ModeLock>().mode = i;
			}
		}

		// Two locations of two levels each; every level button has a lock and three stars, each
		// star with its lit image.
		p = gui.panelChooseLevel.transform;
		gui.levels = new Transform[2];
		for (int l = 0; l < gui.levels.Length; l++) {
			// Each "Location n" holds one child named "Levels", and gui.levels keeps that inner
			// child, not the location itself.
			gui.levels[l] = UI("Levels", UI("Location " + (l + 1), p).transform).transform;
			for (int b = 0; b < 2; b++) {
				// Level numbers run l * 2 + b + 1: location 0 gives levels 1 and 2, location 1
				// gives 3 and 4, matching the four target times.
				Transform button = Command("Level " + (l * 2 + b + 1), gui.levels[l], "OnLevelButtonClick " + (l * 2 + b + 1)).transform;
				UI("Image - Lock", button, typeof(Image));
				Transform stars = UI("Stars", button).transform;
				for (int s = 0; s < 3; s++) {
					// Each star is an image with a child "Image - Lit" image under it.
					UI("Image - Lit", UI("Star " + (s + 1), stars, typeof(Image)).transform, typeof(Image));
				}
			}
		}
		gui.nextLocationButton = Command("Button - Next Location", p, "OnNextLocationButtonClick");
		gui.prevLocationButton = Command("Button - Previous Location", p, "OnPreviousLocationButtonClick");
		gui.unlockAllLevelButton = Command("Button - Unlock All Levels", p, "OnUnlockAllLevelsButtonClick").GetComponent<Button>();

		p = gui.panelGame.transform;
		gui.missionText = Label("Text - Mission", p);
		// The level label sits inside an image bar; the speed, progress and warning labels share
		// the progress bar below.
		gui.levelText = Label("Text - Level", UI("Image - Level Bar", p).transform);
		Transform bar = UI("Image - Progress Bar", p).transform;
		gui.speedText = Label("Text - Speed", bar);
		gui.progressText = Label("Text - Progress", bar);
		gui.progressImage = UI("Image - Progress", bar, typeof(Image)).GetComponent<Image>();
		gui.warningText = Label("Text - Warning", bar, "Stop the engine!");
		// Touch buttons report these values: accelerate and brake both 1, left -1 and right 1.
		gui.accelButton = Touch("Button - Accel", p, 1);
		gui.brakeButton = Touch("Button - Brake", p, 1);
		gui.turnLeftButton = Touch("Button - Left", p, -1);
		gui.turnRightButton = Touch("Button - Right", p, 1);
		GameObject wheel = UI("Steering Wheel", p, typeof(SteeringWheel));
		gui.steeringWheel = wheel.GetComponent<SteeringWheel>();
		gui.steeringWheel.steeringWheelImage = UI("Image - Wheel", wheel.transform, typeof(Image)).GetComponent<Image>();
		// The wheel image is placed at screen point (200, 200) with a 200 by 200 size.
		gui.steeringWheel.steeringWheelImage.rectTransform.position = new Vector3(200, 200, 0);
		gui.steeringWheel.steeringWheelImage.rectTransform.sizeDelta = new Vector2(200, 200);
		gui.tiltInput = UI("Tilt Input", p, typeof(TiltInput)).GetComponent<TiltInput>();
		gui.mirrors = new GameObject[] {
			Command("Button - Mirror Back", p, "OnCameraRotationChange 180"),
			Command("Button - Mirror Ahead", p, "OnCameraRotationChange 0")
		};
		// Camera types 0, 1 and 2, one button each.
		for (int i = 0; i < 3; i++) {
			Command("Button - Camera " + i, p, "OnCameraTypeChange " + i);
		}
		Command("Button - Pause", p, "OnPauseButtonClick");
		Command("Button - Fly", p, "OnFlyToggleButtonClick");
		// Shown over every panel, so it sits on the canvas itself.
		gui.missionResult = Label("Text - Mission Result", c).gameObject;
		gui.missionResult.SetActive(false);

		p = gui.panelSummary.transform;
		gui.missionNameText = Label("Text - Mission Name", p);
		gui.missionResultText = Label("Text - Result", p);
		gui.targetTimeText = Label("Text - Target Time", p);
		gui.yourTimeText = Label("Text - Your Time", p);
		gui.yourBestTimeText = Label("Text - Best Time", p);
		gui.scoreText = Label("Text - Score", p);
		// Index 0 to 2 holds the images for stars 1 to 3.
		gui.starImages = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			gui.starImages[i] = UI("Image - Star " + (i + 1), p, typeof(Image));
		}
		Command("Button - Home", p, "OnHomeButtonClick");
		// This summary button sends "OnLevelButtonClick" with no number, unlike the level buttons,
		// which add their level.
		Command("Button - Levels", p, "OnLevelButtonClick");
		Command("Button - Restart", p, "OnRestartButtonClick");
		Command("Button - Continue", p, "OnContinueButtonClick");

		// Both crash panels have a child named "Text - Counter"; they differ only by parent.
		gui.useCounterText = Label("Text - Counter", gui.panelUseCrashProtection.transform);
		gui.yourProtectionText = Label("Text - Your Protections", gui.panelUseCrashProtection.transform);
		gui.buyCounterText = Label("Text - Counter", gui.panelBuyCrashProtection.transform);
		gui.packCrashProtections1Text = Label("Text - Pack 1", gui.panelBuyCrashProtection.transform);
		gui.packCrashProtections2Text = Label("Text - Pack 2", gui.panelBuyCrashProtection.transform);
		Command("Button - Use It", gui.panelUseCrashProtection.transform, "OnUseItButtonClick");
		Command("Button - Not Now", gui.panelUseCrashProtection.transform, "OnNotNowButtonClick");
		// The pack buttons pass 0 and 1, in the order of the two pack labels above.
		Command("Button - Pack 1", gui.panelBuyCrashProtection.transform, "OnBuyPackCrashProtectionsButtonClick 0");
		Command("Button - Pack 2", gui.panelBuyCrashProtection.transform, "OnBuyPackCrashProtectionsButtonClick 1");
		Command("Button - Not Now", gui.panelBuyCrashProtection.transform, "OnNotNowButtonClick");

		string[] credits = { "Game design and code", "Art and sound", "Thanks for playing!" };
		gui.creditTexts = new GameObject[credits.Length];
		for (int i = 0; i < credits.Length; i++) {
			gui.creditTexts[i] = Label("Text - Credit " + (i + 1), gui.panelCredits.transform, credits[i]).gameObject;
		}

		gui.buttonClip = new AudioClip("button");
		gui.starClips = new AudioClip[] { new AudioClip("star1"), new AudioClip("star2"), new AudioClip("star3") };
	}

	static void Toggles(Transform panel)
	{
		// A window under the given panel holds a sounds box and a controls box.
		Transform window = UI("Image - Window", panel).transform;
		Transform sounds = UI("Image - Sounds", window).transform;
		ToggleGroup controls = UI("Image - Controls", window, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
		// The sounds are saved ticked, as the game's defaults are; the control type is ticked when
		// the panel opens, and its three toggles are one group.
		UI("Toggle - BGM", sounds, typeof(Toggle)).GetComponent<Toggle>().isOn = true;
		UI("Toggle - SFX", sounds, typeof(Toggle)).GetComponent<Toggle>().isOn = true;
		foreach (string type in new[] { "Button", "Wheel", "Tilt" }) {
			// All three control toggles join the one ToggleGroup; none is ticked here.
			UI("Toggle - " + type, controls.transform, typeof(Toggle)).GetComponent<Toggle>().group = controls;
		}
	}

	/// <summary>
	/// The TouchButton gets the image on its own object and the value it reports, for example -1
	/// for the left-turn button.
	/// </summary>
	static TouchButton Touch(string name, Transform parent, float returnValue)
	{
		GameObject go = UI(name, parent, typeof(Image), typeof(TouchButton));
		TouchButton button = go.GetComponent<TouchButton>();
		button.touchButtonImage = go.GetComponent<Image>();
		button.returnValue = returnValue;
		return button;
	}

	/// <summary>
	/// Level index n-1: the spawn at the origin facing +z, two checkpoints ahead, the parking area
	/// beyond them and a wall behind the spawn.
	/// </summary>
	public static void Level(int n)
	{
		// The spawn has no position set, so it stays at the origin.
		Make("Spawn Area", null).tag = "Spawn Area";
		for (int i = 1; i <= 2; i++) {
			// Checkpoint 1 sits at z 15 and checkpoint 2 at z 30, each a 10 by 4 by 2 trigger box
			// at height 1 across the course.
			GameObject checkpoint = Make("Checkpoint " + i, null, typeof(BoxCollider));
			checkpoint.tag = "Checkpoint";
			checkpoint.transform.position = new Vector3(0, 1, 15 * i);
			checkpoint.GetComponent<BoxCollider>().isTrigger = true;
			checkpoint.GetComponent<BoxCollider>().size = new Vector3(10, 4, 2);
		}
		// The parking area is a 4 by 4 by 6 trigger at z 50, 20 past the second checkpoint; its
		// cast mask 1 << 8 = 256 picks only the car layer.
		GameObject area = Make("Parking Area", null, typeof(BoxCollider), typeof(ParkingArea));
		area.tag = "Parking Area";
		area.transform.position = new Vector3(0, 0, 50);
		area.GetComponent<BoxCollider>().isTrigger = true;
		area.GetComponent<BoxCollider>().size = new Vector3(4, 4, 6);
		area.GetComponent<ParkingArea>().castMask = 1 << CarLayer;
		// The wall at z -8 is a solid 10 by 2 by 2 box, not a trigger.
		GameObject wall = Make("Wall", null, typeof(BoxCollider));
		wall.transform.position = new Vector3(0, 1, -8);
		wall.GetComponent<BoxCollider>().size = new Vector3(10, 2, 2);

		GameObject manager = Make("Level Manager", null, typeof(ParkingManager), typeof(VehicleManager), typeof(Timer));
		ParkingManager.ParkingType[] types = {
			ParkingManager.ParkingType.FinishLine,
			ParkingManager.ParkingType.ParkInArea,
			ParkingManager.ParkingType.ParkInAreaWithIndicator,
			ParkingManager.ParkingType.FinishLine
		};
		// The type is picked by n - 1, so n must be 1 to 4: Level(2) gives ParkInArea, Level(3)
		// ParkInAreaWithIndicator, and 1 and 4 FinishLine; any other n throws
		// IndexOutOfRangeException.
		manager.GetComponent<ParkingManager>().parkingType = types[n - 1];
		Timer timer = manager.GetComponent<Timer>();
		// The timer's clock is a root UI object of its own, holding the time label and three star
		// images.
		Transform clock = UI("Timer", null).transform;
		timer.timeText = Label("Text - Time", clock);
		timer.star1 = UI("Image - Star 1", clock, typeof(Image));
		timer.star2 = UI("Image - Star 2", clock, typeof(Image));
		timer.star3 = UI("Image - Star 3", clock, typeof(Image));

		// Camera and CameraController share one object; the cubemap generator is another root.
		Make("Main Camera", null, typeof(Camera), typeof(CameraController));
		Make("Cubemap Generator", null, typeof(Cubemapper.CubemapGenerator));
	}

	public static void Loading()
	{
		// The loading scene holds only the Loader object.
		Make("Loader", null, typeof(Loader));
	}
}
