/*
 * Keeps the player's progress and settings for a driving game in one object that persists across
 * scenes, and runs the pause, continue and game-over flow. Awake loads the saved choices from
 * PlayerPrefs (through the PlayerPrefsX helpers) and creates the audio sources once. Each scene
 * load resets the play flags and loads the crash protection count for the selected mode. GameOver
 * plays a sound, saves a win's best results and shows an ad, then a coroutine hides the result,
 * freezes time and raises OnGameOver. Other code follows these changes through the static Action
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : SingletonBehaviour<GameManager>
{
	public enum ControlType
	{
		Button = 0,
		SteeringWheel = 1,
		/// <summary>
		/// These numbers are saved as ints under KEY_CONTROL_TYPE, so renumbering a member changes
		/// what an existing saved choice means.
		/// </summary>
		Tilt = 3
	}

	/// <summary>
	/// The crash protection key appends the member's name, such as "CrashProtectionForModeFun", so
	/// renaming a member loses that mode's saved count.
	/// </summary>
	public enum GameMode
	{
		Normal,
		Fun,
		Kids,
		Invincible
	}

	const string KEY_CAR_UNLOCK = "CarUnlock";
	const string KEY_MODE_UNLOCK = "ModeUnlock";
	const string KEY_LEVEL_UNLOCK = "LevelUnlock";
	const string KEY_LEVEL_STAR = "LevelStar";
	const string KEY_LEVEL_SCORE = "LevelScore";
	const string KEY_LEVEL_TIME = "LevelTime";
	const string KEY_BGM = "BgmOn";
	const string KEY_SFX = "SfxOn";
	const string KEY_CONTROL_TYPE = "ControlType";
	const string KEY_SELECTED_CAR = "SelectedCar";
	const string KEY_SELECTED_LOCATION = "SelectedLocation";
	const string KEY_UNLIMITED_CRASH_PROTECTION = "UnlimitedCrashProtectionPurchased";
	const string KEY_CRASH_PROTECTION = "CrashProtectionForMode";
	const string KEY_ADS_REMOVER = "AdsRemover";

	[Header("Cars")]
	public CarData[] carDatas;
	/// <summary>
	/// The selected car index is part of every level unlock, star, score and time key, so progress
	/// is kept separately for each car.
	/// </summary>
	[SerializeField] int selectedCar;
	public GameMode selectedMode;
	[Header("Modes")]
	public int NumberOfModes = 4;
	[SerializeField] bool[] modesUnlock;

	[Header("Levels")]
	[SerializeField] int selectedLocation;
	public int selectedLevel;
	[Tooltip("Size of TargetTimes = NumberOfMaps x NumberOfLevelsPerMap")]
	public float[] TargetTimes;

	[Header("Sounds")]
	[SerializeField] bool bgmOn = true;
	public float bgmVolume = 0.1f;
	[SerializeField] bool sfxOn = true;
	public float sfxVolume = 1f;
	AudioSource winSound;
	AudioSource lostSound;
	AudioSource bgmSound;
	public AudioClip bgmClip;
	public AudioClip winClip;
	public AudioClip lostClip;

	[Header("Control Type")]
	[SerializeField] ControlType selectedControlType;

	[Header("Crash Protection")]
	[SerializeField] bool unlimitedCrashProtectionPurchased;
	/// <summary>
	/// A positive value is the number of protections left, -1 means unlimited, and 0 or anything
	/// else below zero brings up the buy prompt in ShowContinue.
	/// </summary>
	[SerializeField] int crashProtectionFromMode;
	public int freeProtectionForNormal = 1;
	public int freeProtectionForFun = 15;
	public int freeProtectionForKids = 20;
	/// <summary>
	/// -1 here gives Invincible mode unlimited protection from its first visit.
	/// </summary>
	public int freeProtectionForInvinsible = -1;

	[Header("Ads")]
	[SerializeField] bool adsRemover;

	[Header("Game Logic Control")]
	public bool gamePause;
	public bool gameEnd;
	public bool showContinue;
	public float gameEndDelay = 3f;

	public static Action OnGamePause;
	public static Action OnGameResume;

	public static Action OnShowUseCrashProtection;
	public static Action OnShowBuyCrashProtection;
	public static Action<bool> OnGameOver;

	public int SelectedCar
	{
		get { return selectedCar; }
		set
		{
			selectedCar = value;
			PlayerPrefs.SetInt(KEY_SELECTED_CAR, value);
		}
	}
	public int NumberOfCars { get { return carDatas.Length; } }

	public int SelectedLocation
	{
		get { return selectedLocation; }
		set
		{
			selectedLocation = value;
			PlayerPrefs.SetInt(KEY_SELECTED_LOCATION, value);
		}
	}
	public int NumberOfLocations { get { return GuiManager.Instance.levels.Length; } }
	/// <summary>
	/// This assumes every location has as many level children as the first one. With 3 locations of
	/// 10 levels, NumberOfLevels is 30, and a level's flat index runs from 0 to 29.
	/// </summary>
	public int NumberOfLevelsPerLocation { get { return GuiManager.Instance.levels[0].childCount; } }
	public int NumberOfLevels { get { return NumberOfLocations * NumberOfLevelsPerLocation; } }

	public bool BgmOn
	{
		get { return bgmOn; }
		set
		{
			bgmOn = value;
			// Playing or stopping uses the bgmSound created in Awake, so this setter needs Awake
			// to have run first.
			PlayerPrefsX.SetBool(KEY_BGM, value);
			if (value)
			{
				bgmSound.Play();
			}
			else
			{
				bgmSound.Stop();
			}
		}
	}

	public bool SfxOn
	{
		get { return sfxOn; }
		set
		{
			sfxOn = value;
			PlayerPrefsX.SetBool(KEY_SFX, value);
		}
	}

	public ControlType SelectedControlType
	{
		get { return selectedControlType; }
		set
		{
			selectedControlType = value;
			PlayerPrefs.SetInt(KEY_CONTROL_TYPE, (int)value);
		}
	}

	public bool UnlimitedCrashProtectionPurchased
	{
		get { return unlimitedCrashProtectionPurchased; }
		set
		{
			unlimitedCrashProtectionPurchased = value;
			PlayerPrefsX.SetBool(KEY_UNLIMITED_CRASH_PROTECTION, value);
		}
	}
	public int CrashProtectionFromMode
	{
		get { return crashProtectionFromMode; }
		set
		{
			crashProtectionFromMode = value;
			// The key depends on selectedMode, so the value is stored under whichever mode is
			// currently selected.
			PlayerPrefs.SetInt(KEY_CRASH_PROTECTION + selectedMode, value);
		}
	}

	public bool AdsRemover
	{
		get { return adsRemover; }
		set
		{
			adsRemover = value;
			PlayerPrefsX.SetBool(KEY_ADS_REMOVER, value);
		}
	}

	/// <summary>
	/// The static flag marks the first instance. It is kept across scene loads, and any copy placed
	/// in a reloaded scene destroys itself, so there is only one set of audio sources and state.
	/// </summary>
	static bool objeCreated = false;
	void Awake()
	{
		if (!objeCreated)
		{
			objeCreated = true;
			DontDestroyOnLoad(gameObject);
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			selectedCar = PlayerPrefs.GetInt(KEY_SELECTED_CAR, selectedCar);
			selectedLocation = PlayerPrefs.GetInt(KEY_SELECTED_LOCATION, selectedLocation);
			// A missing array loads as NumberOfModes false values. The first mode is forced open
			// in memory each launch, and UnlockMode saves that when it writes the array.
			modesUnlock = PlayerPrefsX.GetBoolArray(KEY_MODE_UNLOCK, false, NumberOfModes);
			modesUnlock[0] = true;
			bgmOn = PlayerPrefsX.GetBool(KEY_BGM, bgmOn);
			sfxOn = PlayerPrefsX.GetBool(KEY_SFX, sfxOn);
			selectedControlType = (ControlType)PlayerPrefs.GetInt(KEY_CONTROL_TYPE, (int)selectedControlType);
			unlimitedCrashProtectionPurchased = PlayerPrefsX.GetBool(KEY_UNLIMITED_CRASH_PROTECTION, unlimitedCrashProtectionPurchased);
			adsRemover = PlayerPrefsX.GetBool(KEY_ADS_REMOVER, adsRemover);
			if (!winSound)
			{
				// The win and loss sources use sfxVolume and play once. The background source
				// loops at bgmVolume and starts only when music is enabled.
				winSound = gameObject.AddComponent<AudioSource>();
			}
			winSound.volume = sfxVolume;
			winSound.loop = false;
			winSound.playOnAwake = false;
			winSound.clip = winClip;

			if (!lostSound)
			{
				lostSound = gameObject.AddComponent<AudioSource>();
			}
			lostSound.volume = sfxVolume;
			lostSound.loop = false;
			lostSound.playOnAwake = false;
			lostSound.clip = lostClip;

			bgmSound = gameObject.AddComponent<AudioSource>();
			bgmSound.volume = bgmVolume;
			bgmSound.loop = true;
			bgmSound.playOnAwake = false;
			bgmSound.clip = bgmClip;
			if (bgmOn)
			{
				bgmSound.Play();
			}
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}

	void Start()
	{
		StartCoroutine(Initialize(0f));
		// Calling the handler here gives the starting scene the same flag reset and crash
		// protection load that later scene loads get.
		OnLevelWasLoaded(SceneManager.GetActiveScene().buildIndex);
	}

	IEnumerator Initialize(float delay)
	{
		yield return new WaitForSeconds(delay);
		PaymentManager.Init();
	}

	void Update()
	{}

	void OnLevelWasLoaded(int level)
	{
		// Time is resumed and the pause, end and continue flags are cleared on every load, so a
		// frozen game-over or pause never carries into the next scene.
		Time.timeScale = 1;
		gamePause = false;
		gameEnd = false;
		showContinue = false;
		if (level != 0)
		{
			// Build index 0 and the last build index skip the crash protection load. With 5 scenes
			// in the build, only indices 1 to 3 load it.
			if (level != SceneManager.sceneCountInBuildSettings - 1)
			{
				string key = KEY_CRASH_PROTECTION + selectedMode;
				switch (selectedMode)
				{
					case GameMode.Normal:
						// On the first visit to a mode there is no key yet, so the free allowance
						// is used. The SetInt below then saves it, so the allowance is granted
						// only once. For example, Fun starts at 15.
						crashProtectionFromMode = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : freeProtectionForNormal;
						break;
					case GameMode.Fun:
						crashProtectionFromMode = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : freeProtectionForFun;
						break;
					case GameMode.Kids:
						crashProtectionFromMode = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : freeProtectionForKids;
						break;
					case GameMode.Invincible:
						crashProtectionFromMode = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : freeProtectionForInvinsible;
						break;
				}
				PlayerPrefs.SetInt(key, crashProtectionFromMode);
				// Bought unlimited protection applies in every mode; the mode's saved count is kept.
				if (unlimitedCrashProtectionPurchased)
				{
					// Setting -1 only in memory leaves the stored count unchanged.
					crashProtectionFromMode = -1;
				}
			}
		}
	}

	#region car unlock functions
	public bool IsCarUnlock(int index)
	{
		// Car 0 counts as unlocked whatever is stored.
		if (index == 0)
		{
			return true;
		}
		return PlayerPrefsX.GetBool(KEY_CAR_UNLOCK + index);
	}

	public bool IsAllCarsUnlock()
	{
		// The loop starts at 1 because car 0 is always unlocked.
		for (int i = 1; i < NumberOfCars; i++)
		{
			if (!PlayerPrefsX.GetBool(KEY_CAR_UNLOCK + i))
			{
				return false;
			}
		}
		return true;
	}

	public void UnlockCar(int index)
	{
		PlayerPrefsX.SetBool(KEY_CAR_UNLOCK + index, true);
	}

	public void UnlockAllCars()
	{
		for (int i = 0; i < NumberOfCars; i++)
		{
			UnlockCar(i);
		}
	}
	#endregion

	#region mode and level unlock functions
	public bool IsModeUnlock(int index)
	{
		return modesUnlock[index];
	}

	public void UnlockMode(int index)
	{
		modesUnlock[index] = true;
		PlayerPrefsX.SetBoolArray(KEY_MODE_UNLOCK, modesUnlock);
	}

	public void UnlockAllModes()
	{
		for (int i = 0; i < NumberOfModes; i++)
		{
			modesUnlock[i] = true;
		}
		PlayerPrefsX.SetBoolArray(KEY_MODE_UNLOCK, modesUnlock);
	}

	public bool IsLevelUnlock(int index)
	{
		if (index == 0)
		{
			return true;
		}
		// Keys look like "LevelUnlock2_5" for car 2, level 5. Level 0 is open for every car.
		return PlayerPrefsX.GetBool(KEY_LEVEL_UNLOCK + selectedCar + "_" + index);
	}

	public bool IsAllLevelsUnlock(int map)
	{
		// Converts a map to its range of flat level indices. Map 1 with 10 levels per location
		// checks indices 10 to 19.
		int endIndex = (map + 1) * NumberOfLevelsPerLocation;
		int startIndex = endIndex - NumberOfLevelsPerLocation;
		for (int i = startIndex; i < endIndex; i++)
		{
			if (!IsLevelUnlock(i))
			{
				return false;
			}
		}
		return true;
	}

	public void UnlockLevel(int index)
	{
		PlayerPrefsX.SetBool(KEY_LEVEL_UNLOCK + selectedCar + "_" + index, true);
	}

	public void UnlockAllLevels(int map)
	{
		int endIndex = (map + 1) * NumberOfLevelsPerLocation;
		int startIndex = endIndex - NumberOfLevelsPerLocation;
		for (int i = startIndex; i < endIndex; i++)
		{
			UnlockLevel(i);
		}
	}
	#endregion

	#region star, score, time functions
	public int GetLevelStar(int level)
	{
		return PlayerPrefs.GetInt(KEY_LEVEL_STAR + selectedCar + "_" + level, 0);
	}

	/// <summary>
	/// Adds stars over every car and every level. Levels that were never played have no key and
	/// count as 0.
	/// </summary>
	public int GetTotalStar()
	{
		int total = 0;
		for (int carIx = 0; carIx < NumberOfCars; carIx++)
		{
			for (int levelIx = 0; levelIx < NumberOfLevels; levelIx++)
			{
				total += PlayerPrefs.GetInt(KEY_LEVEL_STAR + carIx + "_" + levelIx, 0);
			}
		}
		return total;
	}

	public int GetTotalStarForCar(int car)
	{
		int total = 0;
		for (int i = 0; i < NumberOfLevels; i++)
		{
			total += PlayerPrefs.GetInt(KEY_LEVEL_STAR + car + "_" + i, 0);
		}
		return total;
	}

	public int GetLevelScore(int level)
	{
		return PlayerPrefs.GetInt(KEY_LEVEL_SCORE + selectedCar + "_" + level, 0);
	}

	public int GetTotalScore()
	{
		int total = 0;
		for (int carIx = 0; carIx < NumberOfCars; carIx++)
		{
			for (int levelIx = 0; levelIx < NumberOfLevels; levelIx++)
			{
				total += PlayerPrefs.GetInt(KEY_LEVEL_SCORE + carIx + "_" + levelIx, 0);
			}
		}
		return total;
	}

	public float GetLevelTime(int level)
	{
		return PlayerPrefs.GetFloat(KEY_LEVEL_TIME + selectedCar + "_" + level, 0f);
	}

	public float GetTotalTime()
	{
		float total = 0;
		for (int carIx = 0; carIx < NumberOfCars; carIx++)
		{
			for (int levelIx = 0; levelIx < NumberOfLevels; levelIx++)
			{
				total += PlayerPrefs.GetFloat(KEY_LEVEL_TIME + carIx + "_" + levelIx, 0);
			}
		}
		return total;
	}
	#endregion

	/// <summary>
	/// Keeps each level's best results for the selected car. Stars and score are saved only when
	/// higher. Time is saved only when lower, and a stored 0 means no time yet, so the first win
	/// always saves. For example, a stored 42.5 is replaced by 40.1.
	/// </summary>
	void SaveWonLevel(Timer timer)
	{
		//check save star
		int star = GetLevelStar(selectedLevel);
		if (star < timer.currentStar)
		{
			star = timer.currentStar;
			PlayerPrefs.SetInt(KEY_LEVEL_STAR + selectedCar + "_" + selectedLevel, star);
		}

		//check save score
		int score = GetLevelScore(selectedLevel);
		if (score < timer.CurrentScore)
		{
			score = timer.CurrentScore;
			PlayerPrefs.SetInt(KEY_LEVEL_SCORE + selectedCar + "_" + selectedLevel, score);
		}

		//check save time
		float time = GetLevelTime(selectedLevel);
		if (time > timer.currentTime || time == 0)
		{
			time = timer.currentTime;
			PlayerPrefs.SetFloat(KEY_LEVEL_TIME + selectedCar + "_" + selectedLevel, time);
		}

		int nextLevel = selectedLevel + 1;
		// Winning the last level of a location unlocks the first level of the next one; for
		// example, level 9 unlocks level 10. Winning the last level overall unlocks nothing.
		if (nextLevel < NumberOfLevels && !IsLevelUnlock(nextLevel))
		{
			UnlockLevel(nextLevel);
		}
	}

	public void GamePause()
	{
		// A time scale of 0 stops physics and scaled timers until GameResume sets it back to 1.
		Time.timeScale = 0;
		gamePause = true;
		if (OnGamePause != null)
		{
			OnGamePause();
		}
	}

	public void GameResume()
	{
		Time.timeScale = 1f;
		gamePause = false;
		showContinue = false;
		if (OnGameResume != null)
		{
			OnGameResume();
		}
	}

	public void ShowContinue()
	{
		// The guard raises only one prompt per crash. GameResume and scene loads clear the flag.
		if (showContinue)
			return;
		showContinue = true;
		// -1 stands for unlimited protection, so it also offers the use prompt.
		if (crashProtectionFromMode > 0 || crashProtectionFromMode == -1)
		{
			if (OnShowUseCrashProtection != null)
			{
				OnShowUseCrashProtection();
			}
		}
		else
		{
			if (OnShowBuyCrashProtection != null)
			{
				OnShowBuyCrashProtection();
			}
		}
	}

	public void GameOver(bool win)
	{
		// Only the first call after a scene load takes effect; later crashes or finishes are
		// ignored until OnLevelWasLoaded clears gameEnd.
		if (!gameEnd)
		{
			gameEnd = true;
			if (win)
			{
				if (sfxOn && winClip)
				{
					winSound.Play();
				}
				// A win saves its progress before the ad is requested.
				SaveWonLevel(Timer.Instance);
				if (AdsManager.Instance)
				{
					AdsManager.Instance.ShowAd(AdsManager.AdPlacement.GamePass);
				}
			}
			else
			{
				if (sfxOn && lostClip)
				{
					lostSound.Play();
				}
				if (AdsManager.Instance)
				{
					AdsManager.Instance.ShowAd(AdsManager.AdPlacement.GameOver);
				}
			}
			StartCoroutine(GameOver(win, gameEndDelay));
		}
	}

	IEnumerator GameOver(bool win, float delay)
	{
		// The result panel appears at once. WaitForSeconds counts scaled time, so the delay stalls
		// while time is paused. Time is frozen only after the panel is hidden, and then OnGameOver
		// listeners run.
		GuiManager.Instance.ShowMissionResult(win);
		yield return new WaitForSeconds(delay);
		GuiManager.Instance.HideMissionResult();
		Time.timeScale = 0;
		if (OnGameOver != null)
		{
			OnGameOver(win);
		}
	}
}
