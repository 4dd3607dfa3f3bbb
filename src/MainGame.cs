/*
 * Runs a touch-controlled endless runner in which a physics body is pushed along +z while pooled
 * floors and obstacles are repositioned ahead of the camera. Update switches on gameMode: 0 is the
 * menu, 1 is the countdown and then play, 2 is pause and 3 is game over. It also runs the
 * countdown through gameStartCounter and starts a queued restart once no ad is showing.
 * FixedUpdate drives the body, the head and the follow camera. BuildLevel writes the shared
 * cursors levelFloors and levelItems, and ItemsResetAll must reset them before each run so pieces
 * start again from z 0. Score, high score, settings and coins persist through PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MainGame : MonoBehaviour
{
	/// <summary>
	/// Player z, copied from the body every Update. UI_ScoreLevelEnergy derives the score from it
	/// and FixedUpdate derives the camera target from it.
	/// </summary>
	public static float posZ = 2f;
	public static float rbSpeed = 6f;
	/// <summary>
	/// Last score written to the HUD, starting at -1 so the first UI_ScoreLevelEnergy call always
	/// writes the text. The game-over screen and the high score check read it.
	/// </summary>
	public static int fixedPlayerScore = -1;
	/// <summary>
	/// 1 plays music, 2 plays ambience only and 3 mutes. Every Play* helper checks for 3 before
	/// playing.
	/// </summary>
	public static int settingMusic = 1;

	/// <summary>
	/// Drained by UI_FloorDownEnergy. Once it reaches 0 or less during play, Update sets gameMode
	/// to 3.
	/// </summary>
	public static float playerEnergy = 100f;
	private static float playerMaxEnergy = 100f;

	/// <summary>
	/// Z at which the next obstacle is placed. Each item adds 10, and a floor-down gap adds 50.
	/// </summary>
	private float levelItems = 15f;

	public Transform mainCamera;
	private Transform cachedMainCamera;

	private Vector3 camVelocity = Vector3.zero;
	private Vector3 targetPosition;

	public Transform rbTransform;
	private Transform cachedRbTransform;

	public Rigidbody rb;
	private Vector3 rbLastPos;
	private bool jumpEnable;


	public Transform rbHeadTransform;

	public Transform Cap1;
	public Transform Cap2;
	public Transform Cap3;
	public Transform Cap4;

	/// <summary>
	/// Cycles from 1 to 5 through itemsCountUp. At 4 and 5 the item draw is limited to choices 0 to
	/// 2.
	/// </summary>
	private int itemsCount = 1;

	/// <summary>
	/// Previous item choice. The reroll loops repeat a draw until it differs from this, so no item
	/// follows itself.
	/// </summary>
	private int lastitemnumber = 3;

	/// <summary>
	/// Next slot to reuse in each pool. Each wraps to 0 after the last element, so pooled objects
	/// are reused round-robin.
	/// </summary>
	private int countNextBlock3;
	private int countNextBlock4;
	private int countNextBlock5;
	private int countNextTube1;
	private int countNextTube2;
	private int countNextPipe;
	private int countNextFanGate;
	private int countNextSteelBall;
	private int countNextFloor;
	private int countNextFloorDown;

	/// <summary>
	/// Build horizon, set to camera z plus 148. Floors and items are placed until their cursors
	/// reach it.
	/// </summary>
	private float camPos = -2f;
	/// <summary>
	/// Z of the next floor segment, advanced 50 per segment.
	/// </summary>
	private float levelFloors;
	/// <summary>
	/// True right after a floor-down gap, so the next segment is always a plain floor and two gaps
	/// never come in a row.
	/// </summary>
	private bool lastFloorDown;
	/// <summary>
	/// Alternates which bridge slot ItemBridge fills next.
	/// </summary>
	private bool bridgeAB;

	public Transform[] Block3 = new Transform[10];
	public Transform[] Block4 = new Transform[10];
	public Transform[] Block5 = new Transform[10];
	public Transform[] Tube1 = new Transform[10];
	public Transform[] Tube2 = new Transform[10];
	public Transform[] Pipe = new Transform[10];
	public Transform[] FanGate = new Transform[10];
	public Transform[] SteelBall = new Transform[10];

	public Transform[] Floor = new Transform[4];
	public Transform[] FloorDown = new Transform[2];
	public Transform[] Bridge = new Transform[4];

	private int ritem;

	/// <summary>
	/// Counts head retargets. When it reaches 20, the head turns toward the camera and the count
	/// restarts at 1.
	/// </summary>
	private int headLookRandom = 1;
	private float headtime = 1f;
	private float headRandomTime = 1f;
	private float headMaxRot = 5f;
	private bool rbHeadLookCam;
	private float headUnLookTime;
	private float headSmooth = 5f;
	private Vector3 headrotation;
	private Quaternion headTarget;
	public Material eyes;

	public Transform RotObj;
	private Transform cachedRotObj;
	private float iscrollx;
	private bool playerJump;

	/// <summary>
	/// 0 menu, 1 countdown or play, 2 paused, 3 game over.
	/// </summary>
	private int gameMode = 1;
	/// <summary>
	/// 1 halves and 3 doubles the touch steering. 2 leaves it unchanged.
	/// </summary>
	private int settingScrollSpeed = 2;

	/// <summary>
	/// Starts at -1 so the first call always redraws the energy bar. It then holds the last drawn
	/// energy, both to skip redraws and to detect a loss.
	/// </summary>
	private float tempPlayerEnergy = -1f;

	private int playerLevel = 1;
	private int tempPlayerLevel = -1;

	public Canvas canvasMainMenu;
	public Canvas canvasSettings;
	public Canvas canvasGamePlay;
	public Canvas canvasPauseMenu;
	public Canvas canvasGameCount;
	public Canvas canvasGameOver;

	public Image countControls;
	public Image count3;
	public Image count2;
	public Image count1;
	public Image countGo;

	public Image selectMusic;
	public Image selectSfx;
	public Image selectMute;
	public Image selectC1;
	public Image selectC2;
	public Image selectC3;

	public Text highScoreText;
	public Text gameScoreText;
	public Text playerLevelText;

	public Image gameEnergyBarTop;
	public Image gameEnergyBarDown;
	public Image lampScore;
	public Image lampLevel;
	public Image energyRED;

	public Text gameOverScoreText;
	public Image hsCup;
	public Text newHighScoreText;

	/// <summary>
	/// Queued restart. Update performs it only once Advertisement.isShowing is false, so a run
	/// never starts under an ad.
	/// </summary>
	private bool goToPlayGame;
	private int highScore;
	private int playerScore;
	private int myCoins;

	/// <summary>
	/// Retries since the last finished rewarded ad. Once it reaches maxAdVideoCount, a retry shows
	/// an ad first.
	/// </summary>
	private int adVideoCount = 1;
	private int maxAdVideoCount = 3;

	private float gameStartTime;
	private float gameTime;
	private float tempGameTime;
	/// <summary>
	/// Countdown stage. 0 starts it and 1 to 4 show 3, 2, 1 and Go. 5 hides the canvas, 6 allows
	/// the game-over screen, and 7 means the game-over screen has been shown.
	/// </summary>
	private int gameStartCounter;

	private Quaternion target;

	private Vector2 touchDeltaPosition;

	public AudioSource sfxCount;
	public AudioSource sfxCountFinal;
	public AudioSource musicDub1;
	public AudioSource musicDub2;
	public AudioSource musicTheme;
	public AudioSource sfxAmbience;
	public AudioSource sfxButton;
	public AudioSource RB_idle;
	public AudioSource RB_jump;
	/// <summary>
	/// Toggles on every PlayMusic call, so successive runs alternate between musicDub1 and
	/// musicDub2.
	/// </summary>
	private bool MusicAB;

	public LayerMask ground;
	public LayerMask item;

	public Light backLight;

	private void Start()
	{
		cachedMainCamera = mainCamera;
		cachedRbTransform = rbTransform;
		cachedRotObj = RotObj;

		// First launch writes default values, so the GetInt reads in LoadGameData return those
		// defaults rather than 0.
		if (PlayerPrefs.HasKey("FirstSave") == false)
		{
			SaveFirst();
		}
		LoadGameData();

		gameMode = 0;
		ItemsResetAll();
		BuildLevel();
		UI_CloseAllMenu();
		UI_ShowMainMenu();
	}

	private void Update()
	{
		// Also reached from HandleAdResult, which runs after an ad closes. The reset and rebuild
		// here give the retry a fresh level.
		if (goToPlayGame && Advertisement.isShowing == false)
		{
			ItemsResetAll();
			BuildLevel();
			UI_CloseAllMenu();
			canvasGamePlay.enabled = true;
			gameMode = 1;
			gameStartCounter = 0;
			playerEnergy = playerMaxEnergy;
			UI_ScoreLevelEnergy();
			rb.WakeUp();
			goToPlayGame = false;
		}
		// Refreshed before any branch runs, so the score and the level builder both see this
		// frame's position.
		posZ = cachedRbTransform.position.z;
		if (gameMode == 0)
		{
			PlayRbIdle();
		}
		if (gameMode == 1)
		{
			// The counter moves forward one step per stage. Each stage therefore fires once, even
			// though its 0.9 s time window spans many frames.
			if (gameStartCounter == 0)
			{
				gameStartTime = Time.time;
				StopAllSounds();
				PlayMusic();
				gameStartCounter = 1;
				countControls.color = Color.white;
				countControls.CrossFadeAlpha(1f, 0f, false);
				canvasGameCount.enabled = true;
			}
			gameTime = Time.time - gameStartTime;
			if (gameTime > 1f && gameTime < 1.9f && gameStartCounter == 1)
			{
				PlaySfxCount();
				gameStartCounter = 2;
				count3.color = Color.white;
				count3.CrossFadeAlpha(1f, 0f, false);
				count3.CrossFadeAlpha(0f, 0.9f, false);
				countControls.CrossFadeAlpha(0f, 0.9f, false);
			}
			if (gameTime > 2f && gameTime < 2.9f && gameStartCounter == 2)
			{
				PlaySfxCount();
				gameStartCounter = 3;
				count2.color = Color.white;
				count2.CrossFadeAlpha(1f, 0f, false);
				count2.CrossFadeAlpha(0f, 0.9f, false);
			}
			if (gameTime > 3f && gameTime < 3.9f && gameStartCounter == 3)
			{
				PlaySfxCount();
				gameStartCounter = 4;
				count1.color = Color.white;
				count1.CrossFadeAlpha(1f, 0f, false);
				count1.CrossFadeAlpha(0f, 0.9f, false);
			}
			if (gameTime > 4f && gameTime < 4.9f && gameStartCounter == 4)
			{
				PlaySfxCountFinal();
				gameStartCounter = 5;
				countGo.color = Color.white;
				countGo.CrossFadeAlpha(1f, 0f, false);
				countGo.CrossFadeAlpha(0f, 0.9f, false);
			}
			if (gameTime > 5f && gameStartCounter == 5)
			{
				canvasGameCount.enabled = false;
				gameStartCounter = 6;
			}
			// Play starts at 4 s, together with "Go", and it keeps running while the Go image
			// fades.
			if (gameTime > 4f)
			{
				BuildLevel();
				PlayRbIdle();
				UI_ScoreLevelEnergy();
				InputGameControls();
				RBCapControl();
				UI_FloorDownEnergy();
				if (playerEnergy <= 0f)
				{
					gameMode = 3;
				}
			}
		}
		// Requiring stage 6 keeps the game-over screen from opening before the countdown canvas
		// has closed. Setting 7 afterwards stops it from rebuilding every frame.
		if (gameMode == 3 && gameStartCounter == 6)
		{
			UI_CloseAllMenu();
			canvasGameOver.enabled = true;
			// fixedPlayerScore holds the final score. The cup and the save apply only when it
			// beats the loaded high score.
			if (highScore < fixedPlayerScore)
			{
				hsCup.enabled = true;
				newHighScoreText.enabled = true;
				SaveGameScore();
			}
			else
			{
				hsCup.enabled = false;
				newHighScoreText.enabled = false;
			}
			gameOverScoreText.text = fixedPlayerScore.ToString();
			rb.Sleep();
			RB_idle.Stop();
			gameStartCounter = 7;
		}
	}

	private void FixedUpdate()
	{
		// Physics-rate work waits until the countdown passes 4 s, which is the same gate as the
		// Update gameplay block.
		if (gameMode == 1 && gameTime > 4f)
		{
			DrivePlayer();
			RBHeadControl();
			// The camera trails 4 units behind the player at a fixed height. SmoothDamp with 0.1 s
			// smooths its motion, and BuildLevel's horizon follows the camera's z.
			targetPosition = new Vector3(0f, -6f, posZ - 4f);
			cachedMainCamera.position = Vector3.SmoothDamp(cachedMainCamera.position, targetPosition, ref camVelocity, 0.1f);
		}
	}

	/// <summary>
	/// If no rewarded ad is ready, the retry happens at once and still counts toward adVideoCount.
	/// </summary>
	public void ShowRewardedVideoAD()
	{
		if (Advertisement.IsReady("rewardedVideo"))
		{
			StopAllSounds();
			UI_CloseAllMenu();
			ShowOptions options = new ShowOptions();
			options.resultCallback = HandleAdResult;
			Advertisement.Show("rewardedVideo", options);
		}
		else
		{
			adVideoCount++;
			goToPlayGame = true;
		}
	}

	private void ShowVideoAD()
	{
		if (Advertisement.IsReady("video"))
		{
			StopAllSounds();
			UI_CloseAllMenu();
			Advertisement.Show("video");
		}
	}

	/// <summary>
	/// Every result queues the retry. Only a finished ad grants a coin and clears the retry count.
	/// </summary>
	private void HandleAdResult(ShowResult result)
	{
		switch (result)
		{
			case ShowResult.Finished:
				// A finished ad adds one coin and saves it. The retry count restarts at 0, which
				// allows three more free retries before the next ad.
				myCoins++;
				SaveGameCoins();
				adVideoCount = 0;
				goToPlayGame = true;
				break;
			case ShowResult.Skipped:
				adVideoCount++;
				goToPlayGame = true;
				break;
			case ShowResult.Failed:
				adVideoCount++;
				goToPlayGame = true;
				break;
		}
	}

	private void PlayMusic()
	{
		musicTheme.Stop();
		sfxAmbience.Stop();
		// In mode 1, successive runs alternate between two dub tracks. In mode 2 only ambience
		// plays, and mode 3 plays nothing.
		if (settingMusic != 3)
		{
			switch (settingMusic)
			{
				case 1:
					if (MusicAB == false)
					{
						musicDub1.Play();
						MusicAB = true;
						break;
					}
					musicDub2.Play();
					MusicAB = false;
					break;
				case 2:
					sfxAmbience.Play();
					break;
			}
		}
	}

	/// <summary>
	/// Stops the in-game dubs, then starts the menu theme or ambience only if it is not already
	/// playing, so returning to the menu does not restart it.
	/// </summary>
	private void PlayTheme()
	{
		musicDub1.Stop();
		musicDub2.Stop();
		if (settingMusic != 3)
		{
			switch (settingMusic)
			{
				case 1:
					if (musicTheme.isPlaying == false)
					{
						musicTheme.Play();
					}
					break;
				case 2:
					if (sfxAmbience.isPlaying == false)
					{
						sfxAmbience.Play();
					}
					break;
			}
		}
	}

	private void StopAllSounds()
	{
		musicTheme.Stop();
		sfxAmbience.Stop();
		musicDub1.Stop();
		musicDub2.Stop();
	}

	private void PlaySfxCount()
	{
		if (settingMusic != 3)
		{
			sfxCount.Play();
		}
	}

	private void PlaySfxJump()
	{
		if (settingMusic != 3)
		{
			RB_jump.Play();
		}
	}

	private void PlaySfxCountFinal()
	{
		if (settingMusic != 3)
		{
			sfxCountFinal.Play();
		}
	}

	private void PlayRbIdle()
	{
		// The idle loop plays only while running and grounded. Its pitch follows forward speed: at
		// level 1, a speed of 9 gives a pitch of 9 / 8 = 1.125.
		if (gameMode == 1 && jumpEnable && settingMusic != 3)
		{
			if (RB_idle.isPlaying == false)
			{
				RB_idle.Play();
			}
			RB_idle.pitch = rb.velocity.z / 8f;
		}
		else
		{
			RB_idle.Stop();
		}
	}

	private void SaveFirst()
	{
		PlayerPrefs.SetInt("FirstSave", 1);
		PlayerPrefs.SetInt("datHighScore", 0);
		PlayerPrefs.SetInt("datSettingMusic", 1);
		PlayerPrefs.SetInt("datSettingScrollSpeed", 2);
		PlayerPrefs.SetInt("datMyCoins", 0);
	}

	private void LoadGameData()
	{
		highScore = PlayerPrefs.GetInt("datHighScore");
		settingMusic = PlayerPrefs.GetInt("datSettingMusic");
		settingScrollSpeed = PlayerPrefs.GetInt("datSettingScrollSpeed");
		myCoins = PlayerPrefs.GetInt("datMyCoins");
		UI_SettingsUpdate();
	}

	/// <summary>
	/// Compares against the stored value instead of the highScore field, so a lower score never
	/// overwrites the saved record.
	/// </summary>
	private void SaveGameScore()
	{
		if (PlayerPrefs.GetInt("datHighScore") < fixedPlayerScore)
		{
			PlayerPrefs.SetInt("datHighScore", fixedPlayerScore);
			highScore = fixedPlayerScore;
		}
	}

	private void SaveGameCoins()
	{
		// Writes only when the coin count has grown. It then calls UI_ShowMainMenu, which
		// re-enables the main menu canvas.
		if (PlayerPrefs.GetInt("datMyCoins") < myCoins)
		{
			PlayerPrefs.SetInt("datMyCoins", myCoins);
			UI_ShowMainMenu();
		}
	}

	/// <summary>
	/// Saved and applied at once. The menu sound restarts under the new mode, and mode 3 leaves
	/// everything stopped.
	/// </summary>
	public void UI_SaveSettingsMusic(int music)
	{
		PlayerPrefs.SetInt("datSettingMusic", music);
		settingMusic = music;
		UI_SettingsUpdate();
		StopAllSounds();
		if (music != 3)
		{
			PlayTheme();
		}
	}

	public void UI_SaveSettingsControls(int controls)
	{
		PlayerPrefs.SetInt("datSettingScrollSpeed", controls);
		settingScrollSpeed = controls;
		UI_SettingsUpdate();
	}

	private void UI_ShowMainMenu()
	{
		highScoreText.text = highScore.ToString();
		canvasMainMenu.enabled = true;
		PlayTheme();
	}

	private void UI_CloseAllMenu()
	{
		canvasMainMenu.enabled = false;
		canvasSettings.enabled = false;
		canvasGamePlay.enabled = false;
		canvasPauseMenu.enabled = false;
		canvasGameOver.enabled = false;
	}

	private void UI_SettingsUpdate()
	{
		switch (settingMusic)
		{
			case 1:
				selectMusic.enabled = true;
				selectSfx.enabled = false;
				selectMute.enabled = false;
				break;
			case 2:
				selectMusic.enabled = false;
				selectSfx.enabled = true;
				selectMute.enabled = false;
				break;
			case 3:
				selectMusic.enabled = false;
				selectSfx.enabled = false;
				selectMute.enabled = true;
				break;
		}
		switch (settingScrollSpeed)
		{
			case 1:
				selectC1.enabled = true;
				selectC2.enabled = false;
				selectC3.enabled = false;
				break;
			case 2:
				selectC1.enabled = false;
				selectC2.enabled = true;
				selectC3.enabled = false;
				break;
			case 3:
				selectC1.enabled = false;
				selectC2.enabled = false;
				selectC3.enabled = true;
				break;
		}
	}

	/// <summary>
	/// Starts a run on the level built in Start or by the last reset. It does not rebuild. It also
	/// counts toward adVideoCount, so the default 1 becomes 2 here.
	/// </summary>
	public void UIButton_PlayGame()
	{
		UI_CloseAllMenu();
		canvasGamePlay.enabled = true;
		gameMode = 1;
		gameStartCounter = 0;
		playerEnergy = playerMaxEnergy;
		UI_ScoreLevelEnergy();
		rb.WakeUp();
		adVideoCount++;
	}

	/// <summary>
	/// Pauses. gameMode 2 skips every Update and FixedUpdate gameplay branch, and sleeping the body
	/// freezes its physics.
	/// </summary>
	public void UIButton_MainMenu()
	{
		UI_CloseAllMenu();
		canvasPauseMenu.enabled = true;
		gameMode = 2;
		rb.Sleep();
	}

	/// <summary>
	/// Leaving from pause resets the pools and the player so the menu shows a fresh level.
	/// </summary>
	public void UIButton_PauseYES()
	{
		gameMode = 0;
		gameStartCounter = 0;
		ItemsResetAll();
		BuildLevel();
		UI_CloseAllMenu();
		UI_ShowMainMenu();
	}

	public void UIButton_PauseNO()
	{
		UI_CloseAllMenu();
		canvasGamePlay.enabled = true;
		gameMode = 1;
		rb.WakeUp();
	}

	public void UIButton_GameOverNO()
	{
		gameMode = 0;
		gameStartCounter = 0;
		ItemsResetAll();
		BuildLevel();
		UI_CloseAllMenu();
		UI_ShowMainMenu();
	}

	/// <summary>
	/// Free retries run until adVideoCount reaches 3. Starting from 1, pressing Play makes it 2 and
	/// one free retry makes it 3. The next retry shows a rewarded ad.
	/// </summary>
	public void UIButton_GameOverYES()
	{
		if (adVideoCount < maxAdVideoCount)
		{
			adVideoCount++;
			UI_CloseAllMenu();
			goToPlayGame = true;
		}
		else
		{
			UI_CloseAllMenu();
			ShowRewardedVideoAD();
		}
	}

	public void UIButton_Settings()
	{
		UI_CloseAllMenu();
		canvasSettings.enabled = true;
	}

	public void UIButton_CloseSettings()
	{
		UI_CloseAllMenu();
		UI_ShowMainMenu();
	}

	private void UI_ScoreLevelEnergy()
	{
		// The score never drops. It is the rounded best z reached minus the start z of 2. Moving
		// back or falling leaves it unchanged.
		if (playerScore < Mathf.RoundToInt(posZ - 2f))
		{
			playerScore = Mathf.RoundToInt(posZ - 2f);
		}
		// The level rises every 400 points. For example, a score of 850 gives floor(2.125) + 1 =
		// 3.
		playerLevel = Mathf.RoundToInt(Mathf.Floor(playerScore / 400f)) + 1;
		if (fixedPlayerScore != playerScore)
		{
			gameScoreText.text = playerScore.ToString();
			fixedPlayerScore = playerScore;
		}
		// Runs once per new level, and on the first call because tempPlayerLevel starts at -1. It
		// flashes both lamps, plays the final count sound and recolors the back light.
		if (tempPlayerLevel != playerLevel)
		{
			playerLevelText.text = playerLevel.ToString();
			tempPlayerLevel = playerLevel;
			lampLevel.color = Color.white;
			lampLevel.CrossFadeAlpha(1f, 0f, false);
			lampLevel.CrossFadeAlpha(0f, 0.9f, false);
			lampScore.color = Color.white;
			lampScore.CrossFadeAlpha(1f, 0f, false);
			lampScore.CrossFadeAlpha(0f, 0.9f, false);
			PlaySfxCountFinal();
			backLight.color = UnityEngine.Random.ColorHSV(0f, 1f, 0.4f, 0.6f, 0.9f, 1f);
		}
		if (tempPlayerEnergy != playerEnergy)
		{
			// The bar is split into two halves. For energy 30, the top half is 30 * 2 / 100 = 0.6
			// and the bottom is 0. For energy 75, the top is full and the bottom is (100 - 25 * 2)
			// / 100 = 0.5.
			if (playerEnergy <= 50f)
			{
				gameEnergyBarTop.fillAmount = playerEnergy * 2f / 100f;
				gameEnergyBarDown.fillAmount = 0f;
			}
			else
			{
				gameEnergyBarTop.fillAmount = 1f;
				gameEnergyBarDown.fillAmount = (100f - (100f - playerEnergy) * 2f) / 100f;
			}
			// The red flash shows only on a loss, not on a refill.
			if (playerEnergy < tempPlayerEnergy)
			{
				energyRED.color = Color.white;
				energyRED.CrossFadeAlpha(1f, 0f, false);
				energyRED.CrossFadeAlpha(0f, 0.9f, false);
			}
			tempPlayerEnergy = playerEnergy;
		}
	}

	private void UI_FloorDownEnergy()
	{
		// While the player is below y = -13, energy drops 5 at most once per second of game time.
		// tempGameTime holds the next allowed time, so 100 energy lasts about 20 seconds down
		// there. The last step clamps to 0.
		if (rbTransform.position.y < -13f && tempGameTime < gameTime)
		{
			if (playerEnergy > 5f)
			{
				playerEnergy -= 5f;
			}
			else
			{
				playerEnergy = 0f;
			}
			tempGameTime = gameTime + 1f;
		}
	}

	private void DrivePlayer()
	{
		if (gameMode == 1)
		{
			// Forward speed is 8 plus the level.
			rbSpeed = 8f + playerLevel;
			// If an item-layer collider lies within 3 units ahead, the body is not pushed forward.
			// It is instead eased back toward the last clear position.
			if (Physics.Raycast(cachedRbTransform.position, Vector3.forward, 3f, item) == false)
			{
				rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, rbSpeed);
				// Records the current x and y with a z 0.2 behind the player, to use as the
				// fallback position when blocked.
				rbLastPos = new Vector3(cachedRbTransform.position.x, cachedRbTransform.position.y, posZ - 0.2f);
			}
			else
			{
				cachedRbTransform.position = Vector3.Slerp(cachedRbTransform.position, rbLastPos, Time.deltaTime);
			}
		}
	}

	private void JumpChecking()
	{
		// Grounded means ground-layer geometry lies within 1.2 units below. When airborne, spin is
		// cleared each frame.
		if (Physics.Raycast(cachedRbTransform.position, Vector3.down, 1.2f, ground))
		{
			jumpEnable = true;
		}
		else
		{
			jumpEnable = false;
			rb.angularVelocity = Vector3.zero;
		}
	}

	private void InputGameControls()
	{
		JumpChecking();
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			touchDeltaPosition = touch.deltaPosition;
			// Steering is horizontal finger motion scaled by 0.2, then by the speed setting,
			// clamped to ±20 degrees per frame. A 60-pixel move gives 12, setting 3 doubles it to
			// 24, and the clamp cuts it to 20.
			iscrollx = touchDeltaPosition.x * 0.2f;
			if (settingScrollSpeed == 1)
			{
				iscrollx /= 2f;
			}
			if (settingScrollSpeed == 3)
			{
				iscrollx *= 2f;
			}
			if (iscrollx > 20f)
			{
				iscrollx = 20f;
			}
			if (iscrollx < -20f)
			{
				iscrollx = -20f;
			}
			switch (touch.phase)
			{
				case TouchPhase.Moved:
					target = Quaternion.Euler(0f, 0f, iscrollx);
					// The world pivot always rotates. The body also rolls, at three times the
					// angle, only while grounded.
					cachedRotObj.localRotation *= target;
					if (jumpEnable)
					{
						cachedRbTransform.RotateAround(cachedRbTransform.position, Vector3.forward, iscrollx * 3f);
						// A jump needs a mostly upward swipe: 0.3 times the y delta must exceed
						// the absolute x delta, and the y delta must be over 5. A delta of (10,
						// 40) passes because 12 > 10.
						if (touchDeltaPosition.y * 0.3f > touchDeltaPosition.x && touchDeltaPosition.y * 0.3f > touchDeltaPosition.x * -1f && touchDeltaPosition.y > 5f)
						{
							// The jump sets the whole velocity, forward speed included.
							// DrivePlayer restores z speed on the next physics step.
							rb.velocity = new Vector3(0f, 10f, 0f);
							playerJump = true;
							PlaySfxJump();
						}
					}
					break;
			}
		}
		else
		{
			// With no touch, steering decays 10% per frame (20, then 18, then 16.2), so the pivot
			// coasts to a stop.
			iscrollx *= 0.9f;
			target = Quaternion.Euler(0f, 0f, iscrollx);
			cachedRotObj.localRotation *= target;
		}
	}

	private void RBHeadControl()
	{
		// The head is a separate transform that is copied onto the body's position each step.
		rbHeadTransform.position = rbTransform.position;
		float scrollTilt = iscrollx * 0.05f;
		// Every 0.4 to 2 s, a new random head pose and easing rate are chosen. Picks pause while
		// the head is facing the camera.
		if (Time.time > headtime && rbHeadLookCam == false)
		{
			headRandomTime = UnityEngine.Random.Range(0.4f, 2f);
			headtime = Time.time + headRandomTime;
			headrotation = new Vector3(UnityEngine.Random.Range(-headMaxRot, headMaxRot), UnityEngine.Random.Range(-headMaxRot * 2f, headMaxRot * 2f), UnityEngine.Random.Range(-headMaxRot, headMaxRot));
			headSmooth = UnityEngine.Random.Range(1f, 5f);
			headLookRandom++;
		}
		// A jump, or every 19th retarget, turns the head toward the camera for 2 s. A jump that
		// arrives during that window stays pending until the window ends.
		if (playerJump || headLookRandom == 20)
		{
			if (headUnLookTime < Time.time)
			{
				rbHeadLookCam = true;
				headUnLookTime = Time.time + 2f;
				playerJump = false;
			}
			if (headLookRandom == 20)
			{
				headLookRandom = 1;
			}
		}
		if (headUnLookTime < Time.time)
		{
			rbHeadLookCam = false;
		}
		if (rbHeadLookCam)
		{
			headTarget = Quaternion.Euler(0f, 180f, 0f);
			rbHeadTransform.rotation = Quaternion.Slerp(rbHeadTransform.rotation, headTarget, Time.deltaTime * 8f);
		}
		else
		{
			headTarget = Quaternion.Euler(Vector3.up + headrotation + new Vector3(0f, scrollTilt * -14f, scrollTilt * 14f));
			rbHeadTransform.rotation = Quaternion.Slerp(rbHeadTransform.rotation, headTarget, Time.deltaTime * headSmooth);
		}
		// A quaternion y component near ±1 means the head is turned about 180 degrees around y,
		// which is the camera-facing pose. In that pose the eye texture switches to its other
		// half.
		if (rbHeadTransform.rotation.y > 0.99f || rbHeadTransform.rotation.y < -0.99f)
		{
			eyes.mainTextureOffset = new Vector2(0f, 0.5f);
		}
		else
		{
			eyes.mainTextureOffset = new Vector2(0f, 0f);
		}
	}

	private void RBCapControl()
	{
		// On the ground the caps ease open to their rest rotation. In the air the body is eased
		// upright and the caps fold to -90 degrees on x.
		if (jumpEnable)
		{
			Cap1.localRotation = Quaternion.Slerp(Cap1.localRotation, Quaternion.identity, Time.deltaTime * 10f);
			Cap2.localRotation = Quaternion.Slerp(Cap2.localRotation, Quaternion.identity, Time.deltaTime * 10f);
			Cap3.localRotation = Quaternion.Slerp(Cap3.localRotation, Quaternion.identity, Time.deltaTime * 10f);
			Cap4.localRotation = Quaternion.Slerp(Cap4.localRotation, Quaternion.identity, Time.deltaTime * 10f);
			return;
		}
		rb.rotation = Quaternion.Slerp(transform.rotation, Quaternion.identity, Time.deltaTime * 20f);
		Quaternion capsFolded = Quaternion.Euler(-90f, 0f, 0f);
		Cap1.localRotation = Quaternion.Slerp(Cap1.localRotation, capsFolded, Time.deltaTime * 10f);
		Cap2.localRotation = Quaternion.Slerp(Cap2.localRotation, capsFolded, Time.deltaTime * 10f);
		Cap3.localRotation = Quaternion.Slerp(Cap3.localRotation, capsFolded, Time.deltaTime * 10f);
		Cap4.localRotation = Quaternion.Slerp(Cap4.localRotation, capsFolded, Time.deltaTime * 10f);
	}

	private void itemsCountUp()
	{
		if (itemsCount == 5)
		{
			itemsCount = 1;
			return;
		}
		itemsCount++;
	}

	private void BuildLevel()
	{
		// Floors and items are generated up to 148 units beyond the camera. After a reset, the
		// camera z of -2 gives a horizon of 146, so floors go at 0, 50 and 100.
		camPos = cachedMainCamera.transform.position.z + 148f;
		if (playerLevel == 1)
		{
			while (levelFloors < camPos)
			{
				// Gaps appear only after a score of 150. The first draw gives a 4-in-5 chance of a
				// floor, and a gap is never followed directly by another.
				if (playerScore > 150)
				{
					if (lastFloorDown == false)
					{
						if (RandomInt(5) < 4)
						{
							ItemFloor();
						}
						else
						{
							// The bridge is placed before ItemFloorDown advances levelFloors, so
							// both share the same z. The added 50 on levelItems leaves that
							// stretch free of items.
							ItemBridge(3);
							ItemFloorDown();
							levelItems += 50f;
						}
					}
					else
					{
						ItemFloor();
					}
				}
				else
				{
					ItemFloor();
				}
			}
			// When lastitemnumber and ritem already differ (for example 3 and 0 after a reset),
			// the reroll loop is skipped, so the first item after a reset is choice 0.
			while (levelItems < camPos)
			{
				while (lastitemnumber == ritem)
				{
					// During the first three of every five items, all four choices are possible.
					// Items 4 and 5 choose only from choices 0 to 2.
					if (itemsCount < 4)
					{
						ritem = RandomInt(4);
					}
					else
					{
						ritem = RandomInt(3);
					}
				}
				lastitemnumber = ritem;
				switch (ritem)
				{
					case 0:
						ItemBlock3();
						break;
					case 1:
						ItemBlock4();
						break;
					case 2:
						ItemPipe();
						break;
					case 3:
						ItemTube2();
						break;
				}
			}
		}
		if (playerLevel == 2)
		{
			while (levelFloors < camPos)
			{
				if (playerScore > 150)
				{
					if (lastFloorDown == false)
					{
						if (RandomInt(5) < 4)
						{
							ItemFloor();
						}
						else
						{
							ItemBridge(3);
							ItemFloorDown();
							levelItems += 50f;
						}
					}
					else
					{
						ItemFloor();
					}
				}
				else
				{
					ItemFloor();
				}
			}
			// Level 2 adds choice 4, the fan gate, to the full draw.
			while (levelItems < camPos)
			{
				while (lastitemnumber == ritem)
				{
					if (itemsCount < 4)
					{
						ritem = RandomInt(5);
					}
					else
					{
						ritem = RandomInt(3);
					}
				}
				lastitemnumber = ritem;
				switch (ritem)
				{
					case 0:
						ItemBlock3();
						break;
					case 1:
						ItemBlock4();
						break;
					case 2:
						ItemPipe();
						break;
					case 3:
						ItemTube2();
						break;
					case 4:
						ItemFanGate();
						break;
				}
			}
		}
		if (playerLevel == 3)
		{
			while (levelFloors < camPos)
			{
				if (playerScore > 150)
				{
					if (lastFloorDown == false)
					{
						if (RandomInt(5) < 4)
						{
							ItemFloor();
						}
						else
						{
							ItemBridge(3);
							ItemFloorDown();
							levelItems += 50f;
						}
					}
					else
					{
						ItemFloor();
					}
				}
				else
				{
					ItemFloor();
				}
			}
			// Level 3 adds choice 5, the steel ball.
			while (levelItems < camPos)
			{
				while (lastitemnumber == ritem)
				{
					if (itemsCount < 4)
					{
						ritem = RandomInt(6);
					}
					else
					{
						ritem = RandomInt(3);
					}
				}
				lastitemnumber = ritem;
				switch (ritem)
				{
					case 0:
						ItemBlock3();
						break;
					case 1:
						ItemBlock4();
						break;
					case 2:
						ItemPipe();
						break;
					case 3:
						ItemTube2();
						break;
					case 4:
						ItemFanGate();
						break;
					case 5:
						ItemSteelBall();
						break;
				}
			}
		}
		// Beyond level 3 the same six choices apply, but Block5 replaces Block3 and Tube1 replaces
		// Tube2.
		if (playerLevel > 3)
		{
			while (levelFloors < camPos)
			{
				if (playerScore > 150)
				{
					if (lastFloorDown == false)
					{
						if (RandomInt(5) < 4)
						{
							ItemFloor();
						}
						else
						{
							ItemBridge(3);
							ItemFloorDown();
							levelItems += 50f;
						}
					}
					else
					{
						ItemFloor();
					}
				}
				else
				{
					ItemFloor();
				}
			}
			while (levelItems < camPos)
			{
				while (lastitemnumber == ritem)
				{
					if (itemsCount < 4)
					{
						ritem = RandomInt(6);
					}
					else
					{
						ritem = RandomInt(3);
					}
				}
				lastitemnumber = ritem;
				switch (ritem)
				{
					case 0:
						ItemBlock5();
						break;
					case 1:
						ItemBlock4();
						break;
					case 2:
						ItemPipe();
						break;
					case 3:
						ItemTube1();
						break;
					case 4:
						ItemFanGate();
						break;
					case 5:
						ItemSteelBall();
						break;
				}
			}
		}
	}

	/// <summary>
	/// A follow-up piece placed right after a tube or fan gate, also kept different from the
	/// previous choice. Choice 0 leaves a 10-unit empty gap.
	/// </summary>
	private void ItemSmall()
	{
		while (lastitemnumber == ritem)
		{
			ritem = RandomInt(3);
		}
		lastitemnumber = ritem;
		switch (ritem)
		{
			case 0:
				ItemEmpty();
				return;
			case 1:
				ItemBlock4();
				return;
			case 2:
				ItemPipe();
				return;
			default:
				return;
		}
	}

	private void ItemEmpty()
	{
		levelItems += 10f;
		itemsCountUp();
	}

	private void ItemBlock3()
	{
		// Each obstacle goes at the item cursor on the track axis with a random roll around z. The
		// next slot then wraps within the pool.
		Block3[countNextBlock3].position = new Vector3(0f, 0f, levelItems);
		Block3[countNextBlock3].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Block3[countNextBlock3].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextBlock3 + 1 == Block3.Length)
		{
			countNextBlock3 = 0;
		}
		else
		{
			countNextBlock3++;
		}
		itemsCountUp();
	}

	private void ItemBlock4()
	{
		Block4[countNextBlock4].position = new Vector3(0f, 0f, levelItems);
		Block4[countNextBlock4].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Block4[countNextBlock4].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextBlock4 + 1 == Block4.Length)
		{
			countNextBlock4 = 0;
		}
		else
		{
			countNextBlock4++;
		}
		itemsCountUp();
	}

	private void ItemBlock5()
	{
		Block5[countNextBlock5].position = new Vector3(0f, 0f, levelItems);
		Block5[countNextBlock5].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Block5[countNextBlock5].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextBlock5 + 1 == Block5.Length)
		{
			countNextBlock5 = 0;
		}
		else
		{
			countNextBlock5++;
		}
		itemsCountUp();
	}

	private void ItemTube1()
	{
		Tube1[countNextTube1].position = new Vector3(0f, 0f, levelItems);
		Tube1[countNextTube1].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Tube1[countNextTube1].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextTube1 + 1 == Tube1.Length)
		{
			countNextTube1 = 0;
		}
		else
		{
			countNextTube1++;
		}
		itemsCountUp();
		ItemSmall();
	}

	private void ItemTube2()
	{
		Tube2[countNextTube2].position = new Vector3(0f, 0f, levelItems);
		Tube2[countNextTube2].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Tube2[countNextTube2].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextTube2 + 1 == Tube2.Length)
		{
			countNextTube2 = 0;
		}
		else
		{
			countNextTube2++;
		}
		itemsCountUp();
		ItemSmall();
	}

	private void ItemPipe()
	{
		Pipe[countNextPipe].position = new Vector3(0f, 0f, levelItems);
		Pipe[countNextPipe].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		Pipe[countNextPipe].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextPipe + 1 == Pipe.Length)
		{
			countNextPipe = 0;
		}
		else
		{
			countNextPipe++;
		}
		itemsCountUp();
	}

	private void ItemFanGate()
	{
		FanGate[countNextFanGate].position = new Vector3(0f, 0f, levelItems);
		FanGate[countNextFanGate].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
		FanGate[countNextFanGate].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextFanGate + 1 == FanGate.Length)
		{
			countNextFanGate = 0;
		}
		else
		{
			countNextFanGate++;
		}
		itemsCountUp();
		ItemSmall();
	}

	private void ItemSteelBall()
	{
		// Unlike the other obstacles, the steel ball keeps its existing rotation.
		SteelBall[countNextSteelBall].position = new Vector3(0f, 0f, levelItems);
		SteelBall[countNextSteelBall].gameObject.SetActive(true);
		levelItems += 10f;
		if (countNextSteelBall + 1 == SteelBall.Length)
		{
			countNextSteelBall = 0;
		}
		else
		{
			countNextSteelBall++;
		}
		itemsCountUp();
	}

	private void ItemBridge(int level)
	{
		// A draw of 1 keeps normal x scale and 0 mirrors x, so the bridge appears on either side.
		int side = RandomInt(2);
		if (level == 3)
		{
			if (bridgeAB == false)
			{
				Bridge[0].position = new Vector3(0f, 0f, levelFloors);
				Bridge[0].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
				if (side == 1)
				{
					Bridge[0].localScale = new Vector3(1f, 1f, 1f);
				}
				else
				{
					Bridge[0].localScale = new Vector3(-1f, 1f, 1f);
				}
			}
			else
			{
				Bridge[1].position = new Vector3(0f, 0f, levelFloors);
				Bridge[1].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
				if (side == 1)
				{
					Bridge[1].localScale = new Vector3(1f, 1f, 1f);
				}
				else
				{
					Bridge[1].localScale = new Vector3(-1f, 1f, 1f);
				}
			}
		}
		else if (level == 2)
		{
			if (bridgeAB == false)
			{
				Bridge[2].position = new Vector3(0f, 0f, levelFloors);
				Bridge[2].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
				if (side == 1)
				{
					Bridge[2].localScale = new Vector3(1f, 1f, 1f);
				}
				else
				{
					Bridge[2].localScale = new Vector3(-1f, 1f, 1f);
				}
			}
			else
			{
				Bridge[3].position = new Vector3(0f, 0f, levelFloors);
				Bridge[3].localEulerAngles = new Vector3(0f, 0f, RandomFloat(360f));
				if (side == 1)
				{
					Bridge[3].localScale = new Vector3(1f, 1f, 1f);
				}
				else
				{
					Bridge[3].localScale = new Vector3(-1f, 1f, 1f);
				}
			}
		}
		// The slot toggles after every call, so consecutive gaps alternate between the two bridges
		// of the chosen pair.
		if (bridgeAB == false)
		{
			bridgeAB = true;
			return;
		}
		bridgeAB = false;
	}

	private void ItemFloorDown()
	{
		FloorDown[countNextFloorDown].position = new Vector3(0f, 0f, levelFloors);
		levelFloors += 50f;
		lastFloorDown = true;
		if (countNextFloorDown + 1 == FloorDown.Length)
		{
			countNextFloorDown = 0;
			return;
		}
		countNextFloorDown++;
	}

	private void ItemFloor()
	{
		// Floors advance the cursor by 50 and clear lastFloorDown, which lets the next segment be
		// a gap again.
		Floor[countNextFloor].position = new Vector3(0f, 0f, levelFloors);
		levelFloors += 50f;
		lastFloorDown = false;
		if (countNextFloor + 1 == Floor.Length)
		{
			countNextFloor = 0;
			return;
		}
		countNextFloor++;
	}

	private int RandomInt(int maxCount)
	{
		// Draws a float in [0, 1,000,000) and keeps the floored remainder after division by
		// maxCount, giving 0 to maxCount - 1. For 123457.8 with maxCount 5, 24691 * 5 = 123455
		// leaves 2.8, which returns 2.
		float draw = UnityEngine.Random.Range(0f, 1000000f);
		float intPart = Mathf.Floor(draw / maxCount);
		draw -= intPart * maxCount;
		return Mathf.RoundToInt(Mathf.Floor(draw));
	}

	private float RandomFloat(float maxCount)
	{
		// Same remainder as RandomInt, kept unfloored, so it lies in [0, maxCount). With 360 it
		// gives a roll angle.
		float draw = UnityEngine.Random.Range(0f, 1000000f);
		float intPart = Mathf.Floor(draw / maxCount);
		draw -= intPart * maxCount;
		return draw;
	}

	/// <summary>
	/// Must run before BuildLevel starts a new run. It moves the camera back so the horizon
	/// restarts near 146, and it zeroes both cursors and every pool index. The body goes back to z
	/// 2 at rest.
	/// </summary>
	private void ItemsResetAll()
	{
		mainCamera.position = new Vector3(0f, -6f, -2f);
		ItemListReset(Block3);
		ItemListReset(Block4);
		ItemListReset(Block5);
		ItemListReset(Tube1);
		ItemListReset(Tube2);
		ItemListReset(Pipe);
		ItemListReset(FanGate);
		ItemListReset(SteelBall);
		ItemListReset(Floor);
		ItemListReset(FloorDown);
		ItemListReset(Bridge);
		lastitemnumber = 3;
		ritem = 0;
		itemsCount = 1;
		// Clearing this lets energy drain start at once in the next run, even though gameTime
		// restarts near 0.
		tempGameTime = 0f;
		gameStartCounter = 0;
		playerLevel = 1;
		playerScore = 0;
		rb.WakeUp();
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		rbTransform.position = new Vector3(0f, -9f, 2f);
		rbTransform.localRotation = Quaternion.identity;
		rbHeadTransform.position = new Vector3(0f, -9f, 2f);
		rbHeadTransform.localRotation = Quaternion.identity;
		rb.rotation = Quaternion.identity;
		Cap1.localRotation = Quaternion.identity;
		Cap2.localRotation = Quaternion.identity;
		Cap3.localRotation = Quaternion.identity;
		Cap4.localRotation = Quaternion.identity;
		rbLastPos = rbTransform.position;
		posZ = rbTransform.position.z;
		rb.Sleep();
		lastFloorDown = false;
		bridgeAB = false;
		countNextBlock3 = 0;
		countNextBlock4 = 0;
		countNextBlock5 = 0;
		countNextTube1 = 0;
		countNextTube2 = 0;
		countNextPipe = 0;
		countNextFanGate = 0;
		countNextSteelBall = 0;
		countNextFloor = 0;
		countNextFloorDown = 0;
		levelFloors = 0f;
		levelItems = 15f;
		iscrollx = 0f;
		RotObj.localRotation = Quaternion.identity;
		count1.CrossFadeAlpha(0f, 0f, false);
		count2.CrossFadeAlpha(0f, 0f, false);
		count3.CrossFadeAlpha(0f, 0f, false);
		countControls.CrossFadeAlpha(0f, 0f, false);
		backLight.color = UnityEngine.Random.ColorHSV(0f, 1f, 0.4f, 0.6f, 0.9f, 1f);
	}

	/// <summary>
	/// Moves every pooled transform back to its parent's origin with no rotation.
	/// </summary>
	private void ItemListReset(Transform[] pool)
	{
		for (int i = 0; i < pool.Length; i++)
		{
			pool[i].localPosition = Vector3.zero;
			pool[i].localRotation = Quaternion.identity;
		}
	}
}
