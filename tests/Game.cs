using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<Game> { }

/// <summary>
/// The one started game that the in-process tests share: player's scenes on a fresh preferences
/// file, the menu open, and its log kept here. Lines are typed as on player's input.
/// </summary>
public class Game
{
	readonly StringWriter log = new StringWriter();

	public Game()
	{
		Console.SetOut(log);
		Program.Start(Player.NewPrefs());
		// Car 3 was bought on an earlier run: the store owns it before it loads, under the id that
		// PaymentManager's product table gives it.
		object car3 = ((IDictionary)typeof(PaymentManager).GetField("shopProducts", BindingFlags.NonPublic | BindingFlags.Static)
			.GetValue(null))[PaymentManager.ShopProduct.UnlockCar3];
		AndroidInAppPurchaseManager.instance.AnswerPaid(true);
		AndroidInAppPurchaseManager.instance.Purchase((string)car3.GetType().GetField("id").GetValue(car3));
		AndroidInAppPurchaseManager.instance.AnswerPaid(false);
		Program.Run(1);
	}

	/// <summary>
	/// Types the lines (";" ends one) as on player's input and returns what the game logged meanwhile.
	/// </summary>
	public string Type(string script)
	{
		foreach (string line in script.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
			Program.Do(line.Split(' '));
		}
		string logged = log.ToString();
		log.GetStringBuilder().Clear();
		return logged;
	}

	/// <summary>
	/// To the menu from wherever the last test left the game, as the summary's home button goes.
	/// </summary>
	public string Home()
	{
		GuiManager.Instance.OnHomeButtonClick();
		return Type("wait 4");
	}

	/// <summary>
	/// Onto the mode choice with the car, from wherever the last test left the game, as a chosen
	/// car leads there.
	/// </summary>
	public void Modes(int car)
	{
		GameManager.Instance.SelectedCar = car;
		GuiManager.Instance.EnterChooseMode();
		Type("wait 0.3");
	}

	/// <summary>
	/// Into a level with the car and mode, from wherever the last test left the game, by way of the
	/// level's location; past the tutorial on level 1.
	/// </summary>
	public string Play(int car, int mode, int level, string script = "")
	{
		Modes(car);
		string played = Type("OnModeButtonClick " + mode);
		GameObject location = GuiManager.Instance.levels[(level - 1) / GameManager.Instance.NumberOfLevelsPerLocation].gameObject;
		for (int i = 0; i < GameManager.Instance.NumberOfLocations && !location.activeInHierarchy; i++) {
			played += Type("OnNextLocationButtonClick");
		}
		return played + Type("OnLevelButtonClick " + level + ";wait 4;" + (level == 1 ? "OnTutorialTap;" : "") + script);
	}
}
