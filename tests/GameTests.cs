/*
 * Runs xUnit tests against one shared Game fixture, which the "Game" collection hands to each
 * test, so xUnit runs them one after another on the same game state. Each test drives the game
 * with command scripts, joined by semicolons, that it passes to game.Type and game.Play, and then
 * reads the singletons held in the fields. Purchases succeed only between store.AnswerPaid(true)
 * and the AnswerPaid(false) in a finally block. Edit-mode checks turn off Application.isPlaying in
 * the same way. A failing assertion therefore never leaves the store paying or the game out of
 * play mode for the next test.
 */
using System.Linq;
using Cubemapper;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

/// <summary>
/// Jobs 17 and 18, called from code, and the rules that need a paid store or that output does not
/// show, on the shared game. Each test takes the game where it needs it and undoes what it bought.
/// </summary>
[Collection("Game")]
public class GameTests
{
	const string Crash = Player.Crash;
	readonly Game game;
	/// <summary>
	/// xUnit builds a new instance for each test, so these singletons are read again at the start
	/// of every test.
	/// </summary>
	readonly GameManager manager = GameManager.Instance;
	readonly GuiManager gui = GuiManager.Instance;
	readonly AndroidInAppPurchaseManager store = AndroidInAppPurchaseManager.instance;

	public GameTests(Game game)
	{
		this.game = game;
	}

	/// <summary>
	/// Links the probe to its group both as a child and through probe.group, so a test can clear
	/// the field and still leave the hierarchy in place.
	/// </summary>
	static (CubemapperGroup, CubemapperProbe) Probe()
	{
		CubemapperGroup group = new GameObject("Group", typeof(CubemapperGroup)).GetComponent<CubemapperGroup>();
		CubemapperProbe probe = new GameObject("Probe", typeof(CubemapperProbe)).GetComponent<CubemapperProbe>();
		probe.transform.SetParent(group.transform);
		probe.group = group;
		return (group, probe);
	}

	[Fact]
	public void Job17_CubemapperInTheEditor()
	{
		// The settings sync and the gizmo are checked in edit mode; the finally block restores
		// play mode even if an assertion throws.
		Application.isPlaying = false;
		try {
			(CubemapperGroup group, CubemapperProbe probe) = Probe();
			probe.transform.position = new Vector3(1, 2, 3);
			probe.gameObject.SendMessage("OnRenderObject");
			ReflectionProbe reflection = probe.GetComponent<ReflectionProbe>();
			// Resources/Cubemapper/CubemapperSettings.json
			Assert.Equal((ReflectionProbeMode.Realtime, ReflectionProbeRefreshMode.EveryFrame, 256),
						 (reflection.mode, reflection.refreshMode, reflection.resolution));

			reflection.center = new Vector3(0, 1, 0);
			reflection.size = new Vector3(4, 5, 6);
			// wireCubes is a static list shared by every draw, so it is cleared first; the count
			// then reflects only this probe's calls.
			Gizmos.wireCubes.Clear();
			probe.gameObject.SendMessage("OnDrawGizmos");
			Assert.Empty(Gizmos.wireCubes);
			probe.showBoundingBoxGizmo = true;
			probe.gameObject.SendMessage("OnDrawGizmos");
			// The centre is the probe's position (1, 2, 3) plus the reflection centre (0, 1, 0),
			// which gives (1, 3, 3); the size passes through unchanged.
			Assert.Equal((new Vector3(1, 3, 3), new Vector3(4, 5, 6)), (Gizmos.wireCubes.Single().center, Gizmos.wireCubes.Single().size));
		}
		finally {
			Application.isPlaying = true;
		}
		// The generator is made only after play mode is back, and after a wait of 0.1 seconds the
		// destroyed-object equality makes it compare equal to null.
		GameObject generator = new GameObject("Cubemap Generator", typeof(CubemapGenerator));
		game.Type("wait 0.1");
		Assert.True(generator == null, "the generator is gone once play starts");
	}

	[Fact]
	public void CubemapperProbeTakesItsGroupsCustomOrItsOwnSettingsInEditModeOnly()
	{
		(CubemapperGroup group, CubemapperProbe probe) = Probe();
		group.settingsMode = CubemapperGroup.GroupSettings.Custom;
		group.customSettings = new ReflectionProbeSettings { resolution = 64, intensity = 2 };
		probe.customSettings = new ReflectionProbeSettings { resolution = 512, mode = ReflectionProbeSettings.ReflectionMode.Realtime };
		(int, float, ReflectionProbeMode) Synced()
		{
			probe.gameObject.SendMessage("OnRenderObject");
			ReflectionProbe reflection = probe.GetComponent<ReflectionProbe>();
			return (reflection.resolution, reflection.intensity, reflection.mode);
		}
		Application.isPlaying = false;
		try {
			// In Group mode with a Custom group, the group's resolution 64 and intensity 2 apply.
			Assert.Equal((64, 2f, ReflectionProbeMode.Baked), Synced());
			probe.settingsMode = CubemapperProbe.ProbeSettingsMode.Custom;
			Assert.Equal((512, 1f, ReflectionProbeMode.Realtime), Synced());
			probe.settingsMode = CubemapperProbe.ProbeSettingsMode.Group;
			probe.group = null;
			// With no group, the probe falls back to its own custom settings, even though its mode
			// says Group.
			Assert.Equal((512, 1f, ReflectionProbeMode.Realtime), Synced());
			probe.group = group;
			group.settingsMode = CubemapperGroup.GroupSettings.Global;
			// The Global group setting gives 256, the same resolution Job17 reads from the
			// settings file.
			Assert.Equal(256, Synced().Item1);
		}
		finally {
			Application.isPlaying = true;
		}
		// Back in play mode the group is Custom again, yet the resolution stays at the last
		// edit-mode value of 256, so syncing happens in edit mode only.
		group.settingsMode = CubemapperGroup.GroupSettings.Custom;
		Assert.Equal(256, Synced().Item1);
	}

	[Fact]
	public void Job18_PublicCalls()
	{
		GameObject root = new GameObject("Root"), child = new GameObject("Child"), grandchild = new GameObject("Grandchild");
		child.transform.SetParent(root.transform);
		grandchild.transform.SetParent(child.transform);
		// "Water" sits at index 4 of the stub's layer list, and all three levels of the hierarchy
		// take it.
		Helpers.ChangeLayersRecursively(root.transform, "Water");
		Assert.Equal(new[] { 4, 4, 4 }, new[] { root.layer, child.layer, grandchild.layer });

		manager.SelectedCar = 2;
		Assert.Equal((true, false), (manager.IsCarUnlock(0), manager.IsCarUnlock(2)));
		manager.UnlockCar(2);
		Assert.Equal((true, false), (manager.IsCarUnlock(2), manager.IsAllCarsUnlock()));
		Assert.Equal((true, true, false), (manager.IsModeUnlock(0), manager.IsLevelUnlock(0), manager.IsLevelUnlock(1)));
		// The totals are captured before the run, and later assertions compare only what this run
		// adds, whatever earlier tests on the shared game left behind.
		int stars = manager.GetTotalStar(), score = manager.GetTotalScore();
		float time = manager.GetTotalTime();

		// Car 2 is faster: the accelerator is let go before the finish line.
		game.Play(2, 0, 1, "press accel;wait 4;release accel;wait 10");
		Timer timer = Timer.Instance;
		Assert.Equal((3, timer.CurrentScore, 3), (manager.GetLevelStar(0), manager.GetLevelScore(0), manager.GetTotalStarForCar(2)));
		Assert.Equal(timer.currentTime, manager.GetLevelTime(0), 3);
		// Each total grows by exactly this run's 3 stars and score, and the total time grows by
		// this run's time.
		Assert.Equal((stars + 3, score + timer.CurrentScore), (manager.GetTotalStar(), manager.GetTotalScore()));
		Assert.Equal(time + timer.currentTime, manager.GetTotalTime(), 3);
		// Both levels of the first location are open now.
		Assert.True(manager.IsLevelUnlock(1));
		Assert.True(manager.IsAllLevelsUnlock(0), "IsAllLevelsUnlock(0) once levels 1 and 2 are open");
		manager.UnlockAllLevels(1);
		Assert.Equal((true, true), (manager.IsAllLevelsUnlock(1), manager.IsLevelUnlock(3)));
	}

	[Fact]
	public void StoreAnswersUnpaidOrPaidByTheTestsCallAndRestoresWhatIsOwned()
	{
		Assert.True(manager.IsCarUnlock(3), "car 3, owned, was restored when the store loaded");

		game.Home();
		game.Modes(0);
		// With the store unpaid, the purchase fails, the mode stays locked with its lock object
		// still shown, and the time scale returns to 1.
		string unpaid = game.Type("OnModeButtonClick 2;yes");
		Assert.Contains("Message: Product Purchase Failed - NOT_PAID", unpaid);
		Assert.Equal((false, 1f), (manager.IsModeUnlock(2), Time.timeScale));
		Assert.Contains(Object.FindObjectsOfType<ModeLock>(), modeLock => modeLock.mode == 2);

		store.AnswerPaid(true);
		try {
			Assert.Contains("Purchased Responce: OK", game.Type("OnModeButtonClick 2;yes;wait 0.1"));
		}
		finally {
			store.AnswerPaid(false);
		}
		Assert.Equal((true, 1f), (manager.IsModeUnlock(2), Time.timeScale));
		Assert.DoesNotContain(Object.FindObjectsOfType<ModeLock>(), modeLock => modeLock.mode == 2);
		// Once bought, the mode button opens the level panel with no dialog.
		Assert.DoesNotContain("Dialog", game.Type("OnModeButtonClick 2"));
		Assert.True(gui.panelChooseLevel.activeSelf);
	}

	[Fact]
	public void NoAdsOnceTheAdsRemoverIsBought()
	{
		// The flag is reset first, so the main-menu ad shows no matter what earlier tests bought.
		manager.AdsRemover = false;
		Assert.Contains("Ad: MainMenu", game.Home() + game.Type("EnterChooseCar"));
		store.AnswerPaid(true);
		try {
			game.Type("OnBackButtonClick;EnterShop;OnShopButtonClick 5;yes;OnBackButtonClick");
			// The script covers a restarted win and a crash that declines protection, so the check
			// for no ads holds on both the win path and the loss path.
			string played = game.Type("EnterChooseCar") + game.Play(0, 0, 1, Player.Drive + "OnRestartButtonClick;wait 4;OnTutorialTap;" + Crash + "OnNotNowButtonClick;wait 4");
			Assert.Contains("Sound: win", played);
			Assert.Contains("Sound: lost", played);
			Assert.DoesNotContain("Ad:", played);
		}
		finally {
			store.AnswerPaid(false);
			manager.AdsRemover = false;
		}
	}

	[Fact]
	public void CrashProtectionsCountPerModeAreUnlimitedWhenBoughtAndOfferPacksWhenUsedUp()
	{
		game.Play(0, 0, 1, Crash);
		Assert.True(gui.panelUseCrashProtection.activeSelf);
		Assert.Equal("Your Crash Protections: 1", gui.yourProtectionText.text);
		game.Type("OnUseItButtonClick;" + Crash);
		Assert.True(gui.panelBuyCrashProtection.activeSelf, "used up");
		// With the store unpaid, the pack purchase leaves the count at 0.
		game.Type("OnBuyPackCrashProtectionsButtonClick 0;yes");
		Assert.Equal(0, manager.CrashProtectionFromMode);
		store.AnswerPaid(true);
		try {
			game.Type("OnBuyPackCrashProtectionsButtonClick 0;yes");
		}
		finally {
			store.AnswerPaid(false);
		}
		// The paid pack's 5, less the one protection spent on resuming, leaves 4, and the game
		// panel is showing again.
		Assert.Equal(5 - 1, manager.CrashProtectionFromMode);
		Assert.True(gui.panelGame.activeSelf);

		manager.UnlockMode(1);
		manager.UnlockMode(3);
		game.Play(0, 1, 1, Crash + "OnUseItButtonClick");
		// In mode 1 the pack's 15, less the one used, leaves 14.
		Assert.Equal(15 - 1, manager.CrashProtectionFromMode);
		game.Play(0, 0, 1);
		// Mode 0 still shows 4, so each mode keeps its own count.
		Assert.Equal(4, manager.CrashProtectionFromMode);
		// Mode 3 stays unlimited even after a protection is used and the car crashes a second
		// time.
		game.Play(0, 3, 1, Crash + "OnUseItButtonClick;" + Crash);
		Assert.Equal("Your Crash Protections: Unlimited", gui.yourProtectionText.text);

		game.Home();
		store.AnswerPaid(true);
		try {
			game.Type("EnterShop;OnShopButtonClick 4;yes");
			game.Play(0, 0, 1, Crash + "OnUseItButtonClick;" + Crash);
			Assert.True(gui.panelUseCrashProtection.activeSelf);
			Assert.Equal("Your Crash Protections: Unlimited", gui.yourProtectionText.text);
		}
		finally {
			store.AnswerPaid(false);
			// The unlimited purchase is undone here, so mode 0 drops back to its own count of 4.
			manager.UnlimitedCrashProtectionPurchased = false;
		}
		game.Play(0, 0, 1);
		Assert.Equal(4, manager.CrashProtectionFromMode);
	}

	[Fact]
	public void AWinSavesOnlyABetterStarScoreOrTimeAndUnlocksTheNextLevel()
	{
		// The same drive follows a leading wait of a different length each time, so only the
		// finish time changes between runs.
		const string Drive = "press accel;wait 5;release accel;wait 10";
		manager.UnlockMode(1);
		game.Play(1, 0, 1, "wait 28;" + Drive);
		Timer first = Timer.Instance;
		Assert.Equal(2, first.currentStar);
		Assert.Equal((2, first.CurrentScore), (manager.GetLevelStar(0), manager.GetLevelScore(0)));
		Assert.Equal(first.currentTime, manager.GetLevelTime(0), 3);
		Assert.Equal((true, false), (manager.IsLevelUnlock(1), manager.IsLevelUnlock(2)));

		// Fun mode gives more time: 3 stars and a better score, in a worse time.
		game.Play(1, 1, 1, "wait 33;" + Drive);
		Timer second = Timer.Instance;
		Assert.True(second.currentStar == 3 && second.currentTime > first.currentTime);
		Assert.Equal((3, second.CurrentScore), (manager.GetLevelStar(0), manager.GetLevelScore(0)));
		// The second run's time is worse, so the saved time stays the first run's.
		Assert.Equal(first.currentTime, manager.GetLevelTime(0), 3);

		// A better time with 2 stars and a lower score.
		game.Play(1, 0, 1, "wait 26.5;" + Drive);
		Timer third = Timer.Instance;
		Assert.True(third.currentStar == 2 && third.currentTime < first.currentTime);
		// Stars and score keep the second run's better values while the time takes the third
		// run's, so each field is saved on its own.
		Assert.Equal((3, second.CurrentScore), (manager.GetLevelStar(0), manager.GetLevelScore(0)));
		Assert.Equal(third.currentTime, manager.GetLevelTime(0), 3);
		// Winning level 0 opens level 1 only.
		Assert.False(manager.IsLevelUnlock(2));
	}

	[Fact]
	public void ParkingNeedsTheCarsAccuracyAndAFinishLineEveryCheckpoint()
	{
		// Car 3 needs 90 accuracy. It stops 2.5 short of the area's centre, then creeps on.
		manager.SelectedCar = 3;
		manager.UnlockLevel(2);
		game.Play(3, 0, 3, "press accel;wait 2.9;release accel;wait 8");
		ParkingManager parking = ParkingManager.Instance;
		// The stop falls short of car 3's 90 accuracy, so the range check keeps the value below
		// that.
		Assert.InRange(parking.totalAcc, 26, 89);
		// The car has stopped and the accuracy shows as a percentage, but the game has not ended,
		// because the accuracy is too low.
		Assert.Equal((true, parking.totalAcc + "%", false), (CarController.Instance.MostlyStopped(), gui.progressText.text, manager.gameEnd));
		game.Type("press accel;wait 0.2");
		Assert.True(gui.warningText.gameObject.activeInHierarchy);
		Assert.NotEqual("Current Speed: 0 km/h", gui.speedText.text);
		// Creeping forward raises the accuracy to 90 or more, and this ends the level as a win.
		Assert.Contains("Sound: win", game.Type("wait 0.2;release accel;wait 5"));
		Assert.True(parking.totalAcc >= 90);

		// Flying over the first checkpoint, landing before the second.
		string missed = game.Play(0, 0, 1, "OnFlyToggleButtonClick;wait 2;press accel;wait 3;OnFlyToggleButtonClick;wait 3;release accel;wait 6");
		Assert.Contains("Sound: lost", missed);
		Assert.Equal("Level failed, you missed a checkpoint!", gui.missionResult.GetComponent<UnityEngine.UI.Text>().text);
		// The missed checkpoint fails the level while the checkpoint index is still 0.
		Assert.Equal(0, ParkingManager.Instance.checkpointIdx);

		// A finish line stays open when the car goes back a checkpoint: before the first one, and
		// after a crash past it (unlimited protections in mode 3), going on and flying over the second.
		manager.UnlockMode(3);
		game.Play(0, 3, 1);
		ParkingManager.Instance.BackOneCheckpoint();
		// Going back a checkpoint from the first one leaves the index at 0 and parking open.
		Assert.Equal((0, true), (ParkingManager.Instance.checkpointIdx, ParkingManager.Instance.canPark));
		missed = game.Type("press accel;wait 3;release accel;press brake;wait 12;OnUseItButtonClick;release brake;wait 1;" +
			"OnFlyToggleButtonClick;wait 2;press accel;wait 2.8;OnFlyToggleButtonClick;wait 1.5;release accel;wait 3");
		Assert.Contains("Sound: lost", missed);
		Assert.Equal("Level failed, you missed a checkpoint!", gui.missionResult.GetComponent<UnityEngine.UI.Text>().text);
	}
}
