using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as its users do: player/ as its own process on a preferences file, with typed
/// lines on its input (";" ends a line in a script here), and returns what it prints.
/// </summary>
static class Player
{
	public const string Levels = "EnterChooseCar;OnChooseCarButtonClick;OnModeButtonClick 0;";
	public const string Level1 = Levels + "OnLevelButtonClick 1;wait 4;OnTutorialTap;";
	/// <summary>Straight ahead through both checkpoints, rolling to a stop in the parking area.</summary>
	public const string Drive = "press accel;wait 6.3;release accel;wait 10;";
	/// <summary>Backward into the wall behind the spawn.</summary>
	public const string Crash = "press brake;wait 4;";
	public const string Next = "OnContinueButtonClick;wait 4;";

	public static string NewPrefs()
	{
		return Path.Combine(Directory.CreateTempSubdirectory("parking").FullName, "player.prefs");
	}

	public static string Run(string script, string prefs = null)
	{
		ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") {
			RedirectStandardInput = true,
			RedirectStandardOutput = true
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		start.ArgumentList.Add(prefs ?? NewPrefs());
		using (Process player = Process.Start(start)) {
			player.StandardInput.Write(script.Replace(';', '\n'));
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			return output;
		}
	}

	/// <summary>
	/// What each `show` printed, in order.
	/// </summary>
	public static string[] Screens(string output)
	{
		return output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0].TrimEnd()).ToArray();
	}

	/// <summary>
	/// Where the car or the camera is on a screen: x, y, z, then the heading in degrees.
	/// </summary>
	public static float[] Place(string screen, string what)
	{
		Match place = Regex.Match(screen, what + @": at \(([^,]+), ([^,]+), ([^)]+)\), facing .*, heading (.+) degrees");
		Assert.True(place.Success, what + " not shown");
		return place.Groups.Values.Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
	}

	public static void Near(float[] expected, float[] actual)
	{
		Assert.True(expected.Zip(actual, (e, a) => Math.Abs(e - a) < 0.11f).All(near => near),
			string.Join(", ", expected) + " expected, seen " + string.Join(", ", actual));
	}

	/// <summary>
	/// The output from the first line that holds the mark on.
	/// </summary>
	public static string After(this string output, string mark)
	{
		int at = output.IndexOf(mark);
		Assert.True(at >= 0, "Not printed: " + mark);
		return output.Substring(at);
	}
}
