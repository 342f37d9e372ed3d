/*
 * Drives the game through the static Player helpers: each test hands Run a semicolon-separated
 * script of button handlers, presses, waits and show steps, and then checks the text log that
 * comes back. Screens cuts that log into the panels printed at each show, so index i is the
 * (i+1)-th show of the script. Place reads one object's numbers from a screen; the tests use index
 * 1 as height, 2 as distance along the track and 3 as heading in degrees. Runs that share a
 * NewPrefs string keep saved progress and options between them, so the order of those Run calls
 * matters.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Player;

/// <summary>
/// The jobs of ../shared/PLAN.md that a person does on the phone, each through its own player.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Level 1 is won in a first run and BGM is switched off in the options. A second run on the
	/// same prefs must then open on the menu with no music line before the connection message.
	/// </summary>
	[Fact]
	public void Job01_StartOpensTheMenuWithSavedProgressAndSettings()
	{
		string prefs = NewPrefs();
		// Music starts looping as the menu appears, before BGM is toggled off.
		string first = Run(Level1 + Drive + "OnHomeButtonClick;wait 4;EnterOptions;toggle BGM", prefs);
		Assert.Contains("Sound: bgm (loop)\n----- Menu -----", first);

		string second = Run("show;EnterChooseCar;show;OnChooseCarButtonClick;OnModeButtonClick 0;show", prefs);
		string[] screens = Screens(second);
		Assert.StartsWith("----- Menu -----\nMessage: Connection Responce - OK", second);
		Assert.StartsWith("Panels: panelMenu", screens[0]);
		// The three stars won on level 1 in the first run carry over into the car chooser.
		Assert.Contains("Text - Stars: 3/12", screens[1]);
		Assert.Contains("Level 1: open, stars 3\n  Level 2: open, stars 0", screens[2]);
	}

	/// <summary>
	/// Car 1 is open and the others are locked. A second click within a second of the first is
	/// dropped, and choosing a locked car or unlocking all cars opens a dialog that is declined
	/// with no.
	/// </summary>
	[Fact]
	public void Job02_ChooseCar()
	{
		string output = Run("EnterChooseCar;show;OnNextCarButtonClick;OnNextCarButtonClick;show;wait 1;" +
			"OnPreviousCarButtonClick;wait 1;OnPreviousCarButtonClick;show;OnChooseCarButtonClick;no;" +
			"OnUnlockAllCarsButtonClick;no;wait 1;OnNextCarButtonClick;OnChooseCarButtonClick;show");
		string[] screens = Screens(output);
		Assert.Contains("Text - Number: No.1/4\n  Text - Name: Rookie\n  Text - Stars: 0/12\n  Text - Choose: Next", screens[0]);
		Assert.DoesNotContain("Car locked", screens[0]);
		// The second click came within a second of the first.
		Assert.Contains("Text - Number: No.2/4\n  Text - Name: Sedan", screens[1]);
		Assert.Contains("Text - Choose: Unlock\n  Car locked", screens[1]);
		// Previous from car 2 goes to car 1 and then wraps to car 4, so the third screen shows
		// No.4.
		Assert.Contains("Text - Number: No.4/4\n  Text - Name: Truck", screens[2]);
		Assert.Contains("Car locked", screens[2]);
		Assert.Contains("Dialog: Do you want to unlock Truck?", output);
		Assert.Contains("Dialog: Do you want to unlock All Cars?", output);
		// With waits between clicks, Next from car 4 wraps to car 1, which is open, so choosing it
		// moves on to the mode panel.
		Assert.StartsWith("Panels: panelChooseMode", screens[3]);
	}

	/// <summary>
	/// Modes 1 to 4 start locked and each one offers its own unlock dialog. Mode 0 is open and
	/// leads to level choice.
	/// </summary>
	[Fact]
	public void Job03_ChooseMode()
	{
		string output = Run("EnterChooseCar;OnChooseCarButtonClick;show;OnModeButtonClick 1;no;OnModeButtonClick 2;no;" +
			"OnModeButtonClick 3;no;OnModeButtonClick 4;no;OnModeButtonClick 0;show");
		string[] screens = Screens(output);
		Assert.Contains("Mode 1 locked\n  Mode 2 locked\n  Mode 3 locked\n  Mode 4 locked", screens[0]);
		foreach (string offer in new[] { "Unlock Fun Mode", "Unlock Kids Mode", "Unlock Invincible Mode", "Unlock All Game Modes" }) {
			Assert.Contains("Dialog: Do you want to " + offer + "?", output);
		}
		Assert.StartsWith("Panels: panelChooseLevel", screens[1]);
	}

	/// <summary>
	/// Levels are shown two to a location. Clicking a locked level offers the same Unlock All
	/// Levels dialog as the unlock-all button.
	/// </summary>
	[Fact]
	public void Job04_ChooseLevel()
	{
		string output = Run(Levels + "show;OnNextLocationButtonClick;show;OnNextLocationButtonClick;OnPreviousLocationButtonClick;show;" +
			"OnNextLocationButtonClick;OnLevelButtonClick 2;no;OnUnlockAllLevelsButtonClick;no;OnLevelButtonClick 1;wait 4;show");
		string[] screens = Screens(output);
		Assert.Contains("Level 1: open, stars 0\n  Level 2: locked, stars 0", screens[0]);
		// One Next moves from levels 1 and 2 to levels 3 and 4.
		Assert.Contains("Level 3: locked, stars 0\n  Level 4: locked, stars 0", screens[1]);
		Assert.Contains("Level 3: locked", screens[2]);
		// Exactly two dialogs: one from the locked level 2 and one from the unlock-all button,
		// both declined.
		Assert.Equal(2, Regex.Matches(output, "Dialog: Do you want to Unlock All Levels\\?").Count);
		Assert.Contains("----- Loading -----\n> wait 4\n----- Game -----", output);
		Assert.StartsWith("Panels: panelTutorial", screens[3]);
	}

	[Fact]
	public void Job05_LoadingWaitsItsDelayThenOpensTheChosenScene()
	{
		// The loading panel is still up after 2.4 s, and the game panel appears within the next
		// 0.5 s.
		string output = Run(Levels + "OnLevelButtonClick 1;show;wait 2.4;show;wait 0.5;show");
		string[] screens = Screens(output);
		Assert.StartsWith("Panels: panelLoading\n  Text - Loading: Loading...", screens[0]);
		Assert.StartsWith("Panels: panelLoading", screens[1]);
		// The game scene has to start after the second wait, not before it.
		Assert.Contains("----- Game -----", output.After("wait 2.4").After("wait 0.5"));
		Assert.Contains("panelTutorial", screens[2]);
	}

	[Fact]
	public void Job06_PlayLevelsWithEachControlType()
	{
		// Steering is tried with buttons, then the wheel, then tilt, switching control type in the
		// pause panel. Each leg adds distance, so the distance of each later leg must exceed the
		// one before.
		string steer = Run(Levels + "OnLevelButtonClick 1;wait 4;show;OnTutorialTap;show;press accel;press left;wait 1;release left;show;" +
			"OnPauseButtonClick;toggle Wheel;OnResumeButtonClick;press accel;press wheel 200 300;drag wheel 300 200;wait 1;release wheel 300 200;show;" +
			"OnPauseButtonClick;toggle Tilt;OnResumeButtonClick;press accel;tilt 0.2;wait 1;show");
		string[] screens = Screens(steer);
		Assert.Contains("Panels: panelTutorial", screens[0]);
		Assert.Contains("Text - Time: 00:00 SEC\n  Timer stars: 3", screens[0]);
		Assert.Contains("Text - Mission: MISSION 1\n  Text - Level: LEVEL 1", screens[1]);
		float[] buttons = Place(screens[2], "Car"), wheel = Place(screens[3], "Car"), tilt = Place(screens[4], "Car");
		// Headings from -180 to 180, to the right above zero.
		float[] headings = new[] { buttons, wheel, tilt }.Select(car => (car[3] + 180) % 360 - 180).ToArray();
		Assert.True(buttons[2] > 1 && headings[0] < -3, "the left button turns the car left");
		Assert.True(wheel[2] > buttons[2] && headings[1] > headings[0] + 3, "the wheel turned right turns the car right");
		Assert.True(tilt[2] > wheel[2] && headings[2] > headings[1] + 3, "tilting right turns the car right");

		// On level 4 the finger leaves the accelerator only once the result shows, as it does at a finish line.
		string park = Run(Level1 + Drive + Next + Drive + "show;" + Next + "press accel;wait 6.3;release accel;wait 1.5;show;wait 10;show;" +
			Next + "press accel;wait 8;release accel;wait 5;show;OnRestartButtonClick;wait 6;show");
		screens = Screens(park);
		// On level 3, 1.5 s after the accelerator is released, the car still shows a non-zero
		// speed and has no stop warning.
		Assert.Matches("Text - Speed: Current Speed: [1-9][0-9]* km/h\n  Text - Progress: [0-9]+%", screens[1]);
		Assert.DoesNotContain("Stop the engine!", screens[1]);
		Assert.Contains("Text - Mission Name: MISSION 2", screens[0]);
		Assert.Contains("Text - Mission Name: MISSION 3", screens[2]);
		Assert.Contains("Text - Mission Name: MISSION 4", screens[3]);
		// One win sound for each of levels 1 to 4.
		Assert.Equal(4, Regex.Matches(park, "Sound: win").Count);
		Assert.True(Place(screens[4], "Car")[2] < 0.1, "untouched after the restart, the car stands at the spawn");
	}

	[Fact]
	public void Job07_WinOrLoseShowsTheResultThenTheSummary()
	{
		// A won level 1 shows its result, then the summary fills its stars over the waits. A
		// restart followed by a crash shows the failed result.
		string output = Run(Level1 + "press accel;wait 6.3;release accel;wait 1;show;wait 3;show;wait 3;show;" +
			"OnRestartButtonClick;wait 4;OnTutorialTap;" + Crash + "OnNotNowButtonClick;show;wait 4;show");
		string[] screens = Screens(output);
		Assert.Contains("Text - Mission Result: Level completed!", screens[0]);
		Assert.Contains("Stars: 1", screens[1]);
		// The score 2979 equals 3 × (1000 − 7), three stars and a time of seven seconds.
		Assert.Contains("Text - Mission Name: MISSION 1\n  Text - Result: Excellent job!\n  Text - Target Time: 00:30\n" +
			"  Text - Your Time: 00:07\n  Text - Best Time: 00:07\n  Text - Score: 2979", screens[2]);
		Assert.Contains("Stars: 3", screens[2]);
		// Splitting on the show steps gives the sounds heard before each screen: the win, then one
		// star sound, then the last two.
		string[] logs = output.Split("> show");
		Assert.Contains("Sound: win", logs[0]);
		Assert.Contains("Sound: star1", logs[1]);
		Assert.DoesNotContain("Sound: star2", logs[1]);
		Assert.Contains("Sound: star2\nSound: star3", logs[2]);
		Assert.Contains("Text - Mission Result: Level failed!", screens[3]);
		// The failed run scores 0 and shows a time of 00:00, while the best time from the earlier
		// win is kept.
		Assert.Contains("Text - Result: Failed!\n  Text - Target Time: 00:30\n  Text - Your Time: 00:00\n" +
			"  Text - Best Time: 00:07\n  Text - Score: 0", screens[4]);
		Assert.Contains("Stars: 0", screens[4]);
		Assert.Contains("Sound: lost", output.After("OnNotNowButtonClick"));
	}

	[Fact]
	public void Job08_SummaryButtons()
	{
		// The buttons are tried in order: Continue from a failed level offers the unlock dialog,
		// Restart, the level list, Back, Next and Home.
		string output = Run(Level1 + Crash + "OnNotNowButtonClick;wait 4;OnContinueButtonClick;no;" +
			"OnRestartButtonClick;wait 4;show;OnTutorialTap;" + Drive + "OnLevelButtonClick;show;OnBackButtonClick;" +
			Next + "show;" + Crash + "OnNotNowButtonClick;wait 4;OnHomeButtonClick;wait 4;show");
		string[] screens = Screens(output);
		// Continue after the level 1 failure asks to unlock levels instead of going on.
		Assert.Contains("> OnContinueButtonClick\nSound: button\nDialog: Do you want to Unlock All Levels?", output);
		Assert.StartsWith("Panels: panelTutorial", screens[0]);
		Assert.Contains("Level 1: open, stars 3\n  Level 2: open, stars 0", screens[1]);
		// Back from the level list returns to the summary, where Next starts level 2.
		Assert.Contains("Text - Mission: MISSION 2", screens[2]);
		Assert.Contains("----- Menu -----", output.After("> OnHomeButtonClick"));
		Assert.StartsWith("Panels: panelMenu", screens[3]);
	}

	[Fact]
	public void Job09_PauseAndResumeWithTheOptions()
	{
		// The game is paused 2 s into the drive and SFX is switched off while paused, 2 s later.
		string output = Run(Level1 + "press accel;wait 2;OnPauseButtonClick;show;wait 2;toggle SFX;show;OnResumeButtonClick;press accel;wait 1;show");
		string[] screens = Screens(output);
		Assert.StartsWith("Panels: panelPause", screens[0]);
		Assert.Contains("Toggle - BGM: on\n  Toggle - SFX: on\n  Toggle - Button: on\n  Toggle - Wheel: off\n  Toggle - Tilt: off", screens[0]);
		// Neither the car nor the clock moves during the 2 s spent in the pause panel.
		Assert.Equal(Place(screens[0], "Car"), Place(screens[1], "Car"));
		Assert.Equal(Regex.Match(screens[0], "Time: .*").Value, Regex.Match(screens[1], "Time: .*").Value);
		Assert.Contains("Toggle - SFX: off", screens[1]);
		Assert.StartsWith("Panels: panelGame", screens[2]);
		Assert.True(Place(screens[2], "Car")[2] > Place(screens[1], "Car")[2], "the car goes on after the pause");
		// SFX being off silences the resume button and every later click.
		Assert.DoesNotContain("Sound: button", output.After("OnResumeButtonClick"));
	}

	[Fact]
	public void Job10_OptionsAreSavedAndShownAgain()
	{
		// The first run saves its toggles in prefs, and the second run reads them back.
		string prefs = NewPrefs();
		string first = Run("EnterOptions;show;toggle BGM;toggle SFX;toggle Tilt;show;OnBackButtonClick;EnterChooseCar", prefs);
		string[] screens = Screens(first);
		Assert.Contains("Toggle - BGM: on\n  Toggle - SFX: on\n  Toggle - Button: on\n  Toggle - Wheel: off\n  Toggle - Tilt: off", screens[0]);
		Assert.Contains("Sound stopped: bgm", first.After("toggle BGM"));
		// Only BGM, SFX and Tilt were toggled, yet Button shows off together with SFX.
		Assert.Contains("Toggle - BGM: off\n  Toggle - SFX: off\n  Toggle - Button: off\n  Toggle - Wheel: off\n  Toggle - Tilt: on", screens[1]);
		Assert.DoesNotContain("Sound: button", first.After("> EnterChooseCar"));

		// Sound effects stay off through a won level, and the pause panel ticks the one control type.
		string second = Run("EnterOptions;show;toggle BGM;OnBackButtonClick;" + Level1 + "OnPauseButtonClick;show;OnResumeButtonClick;" + Drive + "show", prefs);
		screens = Screens(second);
		// BGM saved as off means no music plays until it is toggled on again.
		Assert.DoesNotContain("Sound: bgm", second.Split("> toggle BGM")[0]);
		Assert.Contains("Toggle - BGM: off\n  Toggle - SFX: off\n  Toggle - Button: off\n  Toggle - Wheel: off\n  Toggle - Tilt: on", screens[0]);
		Assert.Contains("Sound: bgm (loop)", second.After("toggle BGM"));
		Assert.Contains("Toggle - BGM: on\n  Toggle - SFX: off\n  Toggle - Button: off\n  Toggle - Wheel: off\n  Toggle - Tilt: on", screens[1]);
		Assert.Contains("Stars: 3", screens[2]);
		Assert.DoesNotContain("Sound: star", second);
	}

	[Fact]
	public void Job11_CrashOffersToGoOnFromTheLastCheckpoint()
	{
		// Braking after 3 s of driving ends in a crash that offers the one crash protection. Using
		// it puts the car back on the track, and the second crash offers only to buy more.
		string output = Run(Level1 + "press accel;wait 3;release accel;press brake;wait 12;show;OnUseItButtonClick;show;" +
			"press brake;wait 12;show;OnUseItButtonClick;wait 3;show");
		string[] screens = Screens(output);
		Assert.StartsWith("Panels: panelUseCrashProtection", screens[0]);
		Assert.Contains("Text - Your Protections: Your Crash Protections: 1", screens[0]);
		Assert.StartsWith("Panels: panelGame", screens[1]);
		// The car comes back near distance 15, within 0.5.
		Assert.Equal(15, Place(screens[1], "Car")[2], 0.5);
		Assert.StartsWith("Panels: panelBuyCrashProtection", screens[2]);
		Assert.Contains("Text - Pack 1: 5 Crash Protections\n  Text - Pack 2: 50 Crash Protections", screens[2]);
		// The use button is gone from the buy panel, so pressing it again does nothing.
		Assert.Contains("> OnUseItButtonClick\nNot on the screen: OnUseItButtonClick", output);
		Assert.Contains("Text - Mission Result: Level failed!", screens[3]);
		// The fourth log piece, after the third show, holds the lost sound from the failure 3 s
		// later.
		Assert.Contains("Sound: lost", output.Split("> show")[3]);
	}

	[Fact]
	public void Job12_CameraTypesAndMirrors()
	{
		// Camera types 1, 2 and 0 are each set around the car, with mirror rotations of 180 and 0.
		string output = Run(Level1 + "press accel;wait 1;release accel;wait 3;show;OnCameraTypeChange 1;show;OnCameraTypeChange 2;show;" +
			"OnCameraRotationChange 180;show;OnCameraTypeChange 0;show;OnCameraRotationChange 0;show");
		float[][] car = Screens(output).Select(s => Place(s, "Car")).ToArray();
		float[][] camera = Screens(output).Select(s => Place(s, "Camera")).ToArray();
		Assert.True(camera[0][2] < car[0][2] - 3 && camera[0][1] > car[0][1] + 1, "behind and above the car");
		// Type 1 sits 1 above and 2.5 ahead along the track, heading 0.
		Near(new[] { car[1][0], car[1][1] + 1, car[1][2] + 2.5f, 0 }, camera[1]);
		Near(new[] { car[2][0], car[2][1] + 1.2f, car[2][2] + 0.3f, 0 }, camera[2]);
		// Rotation 180 keeps type 2 in place and only turns it around.
		Near(new[] { car[3][0], car[3][1] + 1.2f, car[3][2] + 0.3f, 180 }, camera[3]);
		Assert.True(camera[4][2] > car[4][2] + 3 && camera[4][3] == 180, "ahead of the car, looking back at it");
		// After switching back to type 0 and rotation 0, the camera matches the first screen
		// exactly.
		Assert.Equal(camera[0], camera[5]);
	}

	[Fact]
	public void Job13_FlyModeLiftsTheCarAndDecidesNothingWhileFlying()
	{
		// Level 3, park with indicator: the toggle comes as the car rolls to a stop in the parking area.
		string output = Run(Level1 + Drive + Next + Drive + Next + "press accel;wait 6.3;release accel;wait 1.8;OnFlyToggleButtonClick;wait 2;show;" +
			"OnFlyToggleButtonClick;wait 1;show;wait 3;show");
		string[] screens = Screens(output);
		// The car has flown for 2 s and has been falling for 1 s.
		float[] flying = Place(screens[0], "Car"), landing = Place(screens[1], "Car");
		Assert.True(flying[1] > 5 && flying[2] > 45 && flying[2] < 55, "over the parking area");
		Assert.StartsWith("Panels: panelGame", screens[0]);
		Assert.True(landing[1] > 1, "still coming down");
		Assert.StartsWith("Panels: panelGame", screens[1]);
		// No win is heard while flying or during the first second of the landing.
		Assert.DoesNotContain("Sound: win", string.Join("", output.After("> OnFlyToggleButtonClick").Split("> show").Take(2)));
		Assert.Contains("Sound: win", output.Split("> show")[2]);
		Assert.Contains("Level completed!", screens[2]);
		// At rest after landing the car stands at height 0.5, within 0.05.
		Assert.Equal(0.5, Place(screens[2], "Car")[1], 0.05);
	}

	[Fact]
	public void Job14_ShopOffersEachProductAndTheStoreAnswersUnpaid()
	{
		// Only product 0 is accepted with yes. The store answers that it is unpaid, so mode 1
		// stays locked afterwards.
		string output = Run("EnterShop;show;OnShopButtonClick 0;yes;OnShopButtonClick 1;no;OnShopButtonClick 2;no;OnShopButtonClick 3;no;" +
			"OnShopButtonClick 4;no;OnShopButtonClick 5;no;OnBackButtonClick;EnterChooseCar;OnChooseCarButtonClick;show");
		Assert.StartsWith("Panels: panelShop", Screens(output)[0]);
		foreach (string offer in new[] { "Unlock Fun Mode", "Unlock Kids Mode", "Unlock Invincible Mode", "Unlock All Game Modes",
										 "buy Unlimited Crash Protections", "buy Ads Remover" }) {
			Assert.Contains("Dialog: Do you want to " + offer + "?", output);
		}
		Assert.Contains("> yes\nMessage: Product Purchase Failed - NOT_PAID", output);
		Assert.Contains("Mode 1 locked", Screens(output)[1]);
	}

	[Fact]
	public void Job15_CreditsTakeTurnsEveryThreeSeconds()
	{
		// Three credits are shown in turn, and the fourth show returns to the first.
		string[] screens = Screens(Run("EnterCredits;show;wait 3;show;wait 3;show;wait 3;show"));
		Assert.Equal("Panels: panelCredits\n  Text - Credit 1: Game design and code", screens[0]);
		Assert.Equal("Panels: panelCredits\n  Text - Credit 2: Art and sound", screens[1]);
		Assert.Equal("Panels: panelCredits\n  Text - Credit 3: Thanks for playing!", screens[2]);
		Assert.Equal(screens[0], screens[3]);
	}

	[Fact]
	public void Job16_AdsOnMenuPassAndOver()
	{
		// Reaches the menu, passes level 1 and fails level 2, each with its ad.
		string output = Run(Level1 + Drive + Next + Crash + "OnNotNowButtonClick;wait 4");
		string[] ads = Regex.Matches(output, "Ad: .*").Select(m => m.Value).ToArray();
		Assert.Equal(new[] { "Ad: MainMenu", "Ad: GamePass", "Ad: GameOver" }, ads);
		// Each ad follows the sound of its result.
		Assert.Contains("Sound: win\nAd: GamePass", output);
		Assert.Contains("Sound: lost\nAd: GameOver", output);
	}

	[Fact]
	public void TimerStarsDropAtTheTargetTimeAndItsOffsetsAndTheScoreFollows()
	{
		// Total times at the six shows are 29, 31, 73, 76, 118 and 121 s. The star drops therefore
		// fall between 29 and 31, 73 and 76, and 118 and 121 seconds.
		string[] screens = Screens(Run(Level1 + "wait 29;show;wait 2;show;wait 42;show;wait 3;show;wait 42;show;wait 3;show;" + Drive + "show"));
		int[] stars = screens.Take(6).Select(s => int.Parse(Regex.Match(s, "Timer stars: (.)").Groups[1].Value)).ToArray();
		Assert.Equal(new[] { 3, 2, 2, 1, 1, 0 }, stars);
		Assert.Contains("Text - Result: Not bad!", screens[6]);
		// With the timer down to zero stars, the finish scores 0 even though the result reads Not
		// bad!.
		Assert.Contains("Text - Score: 0", screens[6]);

		string summary = Screens(Run(Level1 + "wait 31;" + Drive + "show"))[0];
		Match time = Regex.Match(summary, "Your Time: (..):(..)");
		int seconds = int.Parse(time.Groups[1].Value) * 60 + int.Parse(time.Groups[2].Value);
		Assert.Contains("Text - Result: Good job!", summary);
		// For example a finish at 00:33 with two stars gives 2 × 967 = 1934.
		Assert.Contains("Text - Score: " + 2 * (1000 - seconds), summary);
		Assert.Contains("Stars: 2", summary);
	}
}
