using System;
using System.IO;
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
		// Car 3 was bought on an earlier run: the store owns it before the game starts.
		AndroidInAppPurchaseManager.instance.AnswerPaid(true);
		AndroidInAppPurchaseManager.instance.Purchase("com.dorrinor.flyingcar.unlock_car_3");
		AndroidInAppPurchaseManager.instance.AnswerPaid(false);
		Program.Start(Player.NewPrefs());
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
	/// Into a level with the car and mode, from wherever the last test left the game; past the
	/// tutorial on level 1.
	/// </summary>
	public string Play(int car, int mode, int level, string script = "")
	{
		Type("EnterChooseMode");
		GameManager.Instance.SelectedCar = car;
		return Type("OnModeButtonClick " + mode + ";OnLevelButtonClick " + level + ";wait 4;" + (level == 1 ? "OnTutorialTap;" : "") + script);
	}
}
