// Plays the Unity player's part: builds the scenes in code (Scenes.cs), opens the menu, runs frames,
// and turns typed lines from standard input into what a person does on the phone: taps, touches on
// the pedals and the steering wheel, tilts, answers to the store's dialogs. At the end of input it
// saves the preferences and ends.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
	const float Frame = 1f / 30;

	static void Main(string[] args)
	{
		string prefs = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PARKING_PREFS");
		Start(string.IsNullOrEmpty(prefs) ? "player.prefs" : prefs);
		Run(1);

		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', '\t').Where(w => w != "").ToArray();
			if (words.Length == 0) {
				continue;
			}
			Console.WriteLine("> " + string.Join(" ", words));
			try {
				Do(words);
			}
			catch (Exception e) {
				Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Registers the scenes, loads the preferences and opens the menu; its first frame starts the store.
	/// </summary>
	internal static void Start(string prefs)
	{
		Host.Scenes.Add(Scenes.Menu);
		for (int i = 1; i <= 4; i++) {
			int level = i;
			Host.Scenes.Add(() => Scenes.Level(level));
		}
		Host.Scenes.Add(Scenes.Loading);

		Application.isPlaying = true;
		PlayerPrefs.Load(prefs);
		Host.Open(0);
	}

	internal static void Run(float seconds)
	{
		for (int i = Mathf.RoundToInt(seconds / Frame); i > 0; i--) {
			Host.Step(Frame);
		}
	}

	static float Number(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	internal static void Do(string[] w)
	{
		GuiManager gui = GuiManager.Instance;
		switch (w[0]) {
			case "press":
			case "drag":
			case "release":
				EventTriggerType type = w[0] == "press" ? EventTriggerType.PointerDown :
										w[0] == "drag"  ? EventTriggerType.Drag : EventTriggerType.PointerUp;
				if (w[1] == "wheel") {
					Host.Pointer(gui.steeringWheel.steeringWheelImage.gameObject, type, new Vector2(Number(w[2]), Number(w[3])));
				}
				else {
					TouchButton button = w[1] == "accel" ? gui.accelButton : w[1] == "brake" ? gui.brakeButton :
										 w[1] == "left"  ? gui.turnLeftButton : w[1] == "right" ? gui.turnRightButton : null;
					Host.Pointer(button.touchButtonImage.gameObject, type, Vector2.zero);
				}
				break;
			case "tilt":
				Input.acceleration = new Vector3(Number(w[1]), 0, 0);
				break;
			case "yes":
			case "no":
				if (AndroidDialog.Open == null) {
					Console.WriteLine("No dialog open");
					break;
				}
				AndroidDialog.Open.Answer(w[0] == "yes" ? AndroidDialogResult.YES : AndroidDialogResult.NO);
				Run(Frame);
				break;
			case "toggle":
				TapToggle(gui, w[1]);
				break;
			case "wait":
				Run(Number(w[1]));
				break;
			case "show":
				Show(gui);
				break;
			default:
				Tap(gui, w);
				break;
		}
	}

	/// <summary>
	/// A tap on a button, when one that stands for the command is on the screen and takes taps: the
	/// GuiManager method that it calls, then a few frames for the panels to open.
	/// </summary>
	static void Tap(GuiManager gui, string[] w)
	{
		MethodInfo method = typeof(GuiManager).GetMethods().FirstOrDefault(m =>
			m.Name == w[0] && m.DeclaringType == typeof(GuiManager) && m.GetParameters().Length == w.Length - 1);
		if (method == null) {
			Console.WriteLine("Unknown command: " + w[0]);
			return;
		}
		string command = string.Join(" ", w);
		if (!Scenes.Buttons.Any(b => b.Key == command && b.Value.activeInHierarchy && b.Value.GetComponent<Button>().interactable)) {
			Console.WriteLine("Not on the screen: " + command);
			return;
		}
		object[] args = method.GetParameters().Select((p, i) =>
			Convert.ChangeType(w[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
		method.Invoke(gui, args);
		Run(0.3f);
	}

	/// <summary>
	/// A tap on a toggle of the open options or pause panel: BGM and SFX flip; Button, Wheel and
	/// Tilt are one group, where the tapped one is ticked.
	/// </summary>
	static void TapToggle(GuiManager gui, string name)
	{
		GameObject panel = gui.panelPause.activeInHierarchy ? gui.panelPause : gui.panelOptions;
		if (!panel.activeInHierarchy) {
			Console.WriteLine("No options on the screen");
			return;
		}
		bool sound = name == "BGM" || name == "SFX";
		Toggle toggle = panel.transform.Find("Image - Window/Image - " + (sound ? "Sounds" : "Controls") + "/Toggle - " + name).GetComponent<Toggle>();
		toggle.isOn = toggle.group != null || !toggle.isOn;
		Run(Frame);
	}

	/// <summary>
	/// The screen: the open panels, every shown text and toggle, the locks and stars, and in a level
	/// the car and the camera.
	/// </summary>
	static void Show(GuiManager gui)
	{
		var panels = typeof(GuiManager).GetFields()
			.Where(f => f.Name.StartsWith("panel") && ((GameObject)f.GetValue(gui)).activeInHierarchy)
			.Select(f => f.Name);
		Console.WriteLine("Panels: " + string.Join(", ", panels));
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>()) {
			if (text.gameObject.activeInHierarchy) {
				Console.WriteLine("  " + text.gameObject.name + ": " + text.text.Replace("\n", " ").Trim());
			}
		}
		foreach (Toggle toggle in UnityEngine.Object.FindObjectsOfType<Toggle>()) {
			if (toggle.gameObject.activeInHierarchy) {
				Console.WriteLine("  " + toggle.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
			}
		}
		foreach (ModeLock modeLock in UnityEngine.Object.FindObjectsOfType<ModeLock>()) {
			Console.WriteLine("  Mode " + modeLock.mode + " locked");
		}
		if (gui.carLock.activeInHierarchy) {
			Console.WriteLine("  Car locked");
		}
		foreach (Transform levels in gui.levels) {
			if (levels.gameObject.activeInHierarchy) {
				foreach (Transform level in levels) {
					int stars = 0;
					foreach (Transform star in level.Find("Stars")) {
						stars += star.GetChild(0).gameObject.activeSelf ? 1 : 0;
					}
					Console.WriteLine("  " + level.gameObject.name + ": " +
									  (level.Find("Image - Lock").gameObject.activeSelf ? "locked" : "open") + ", stars " + stars);
				}
			}
		}
		if (gui.panelSummary.activeInHierarchy) {
			Console.WriteLine("  Stars: " + gui.starImages.Count(s => s.activeSelf));
		}
		Timer timer = Timer.Instance;
		if (timer) {
			Console.WriteLine("  Timer stars: " + new[] { timer.star1, timer.star2, timer.star3 }.Count(s => s.activeSelf));
		}
		VehicleManager vehicles = VehicleManager.Instance;
		if (vehicles && vehicles.vp) {
			Place("Car", vehicles.vp.transform);
		}
		if (CameraController.Instance) {
			Place("Camera", CameraController.Instance.transform);
		}
	}

	static void Place(string what, Transform t)
	{
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
			"{0}: at ({1:0.0}, {2:0.0}, {3:0.0}), facing ({4:0.00}, {5:0.00}, {6:0.00}), heading {7:0} degrees",
			what, t.position.x, t.position.y, t.position.z, t.forward.x, t.forward.y, t.forward.z, t.eulerAngles.y));
	}
}
