/*
 * Checks the menus and saved settings by calling MainGame's button methods directly and reading
 * canvases, texts, sounds and PlayerPrefs. PlayerPrefs are kept in a file, so building a new
 * Player on a new Scene within a test starts the game again from what the first start saved.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class MenuTests
{
	[Fact]
	public void FirstStartWritesDefaultsLaysOutTheLevelAndShowsTheMainMenu()
	{
		MainGame game = Run.Start().scene.game;
		Assert.Equal(1, PlayerPrefs.GetInt("FirstSave"));
		Assert.Equal(1, PlayerPrefs.GetInt("datSettingMusic"));
		Assert.Equal(2, PlayerPrefs.GetInt("datSettingScrollSpeed"));
		Assert.True(game.canvasMainMenu.enabled);
		Assert.Equal("0", game.highScoreText.text);
		Assert.True(game.musicTheme.isPlaying);
		Assert.True(game.Block3[0].gameObject.activeSelf);
		Assert.Equal(15f, game.Block3[0].position.z);
		// A new Scene empties the object list and the new Player sends Start again, so the 42
		// saved here must come back as the shown high score.
		PlayerPrefs.SetInt("datHighScore", 42);
		Assert.Equal("42", new Player(new Scene()).scene.game.highScoreText.text);
	}

	[Fact]
	public void SettingsAreSavedMarkedHeardAndReadBackOnTheNextStart()
	{
		MainGame game = Run.Start().scene.game;
		game.UIButton_Settings();
		Assert.True(game.canvasSettings.enabled);
		game.UI_SaveSettingsMusic(2);
		game.UI_SaveSettingsControls(3);
		Assert.True(game.selectSfx.enabled && game.selectMusic.enabled == false);
		Assert.True(game.selectC3.enabled && game.selectC2.enabled == false);
		Assert.True(game.sfxAmbience.isPlaying && game.musicTheme.isPlaying == false);
		game.UIButton_CloseSettings();
		Assert.True(game.canvasMainMenu.enabled && game.canvasSettings.enabled == false);

		// This second start must bring back both choices and the ambience from the file alone.
		MainGame next = new Player(new Scene()).scene.game;
		Assert.True(next.selectSfx.enabled && next.selectC3.enabled && next.sfxAmbience.isPlaying);
		next.UI_SaveSettingsMusic(3);
		Assert.True(next.selectMute.enabled);
		Assert.False(next.sfxAmbience.isPlaying || next.musicTheme.isPlaying);
	}

	[Fact]
	public void GameOverShowsTheScoreAndSavesOnlyANewHighScore()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		// Score is the rounded z less the start z of 2, so z 107 gives 105, which must beat the
		// high score and be saved.
		game.rbTransform.position = new Vector3(0f, -9.5f, 107f);
		Run.GameOver(player);
		int high = int.Parse(game.gameOverScoreText.text);
		Assert.True(high >= 100);
		Assert.Equal(game.gameScoreText.text, game.gameOverScoreText.text);
		Assert.True(game.hsCup.enabled && game.newHighScoreText.enabled);
		Assert.Equal(high, PlayerPrefs.GetInt("datHighScore"));

		// A fresh run from the start ends lower, so the saved high score stays and no cup shows.
		game.UIButton_GameOverNO();
		game.UIButton_PlayGame();
		Run.GameOver(player);
		Assert.True(int.Parse(game.gameOverScoreText.text) < high);
		Assert.False(game.hsCup.enabled);
		Assert.Equal(high, PlayerPrefs.GetInt("datHighScore"));
	}

	[Fact]
	public void ReplayIsFreeThenEachAdResultRestartsAndOnlyAFinishedAdEarnsACoin()
	{
		Player player = Run.Play(0f);
		// The first replay is free and earns nothing; skipped, failed and unready ads still
		// restart the run, and only the last, finished ad adds a coin.
		Replay(player, true, ShowResult.Finished, 0);
		Replay(player, true, ShowResult.Skipped, 0);
		Replay(player, true, ShowResult.Failed, 0);
		Replay(player, false, ShowResult.Finished, 0);
		Replay(player, true, ShowResult.Finished, 1);
		Run.GameOver(player);
		player.scene.game.UIButton_GameOverNO();
		player.Wait(Player.Step);
		Assert.True(player.scene.game.canvasMainMenu.enabled && player.scene.game.musicTheme.isPlaying);
	}

	/// <summary>
	/// Ends the run, sets how Advertisement's next ad goes, presses replay and runs a frame; coins
	/// is the saved total so far, and energy must be back at 100.
	/// </summary>
	private static void Replay(Player player, bool ready, ShowResult result, int coins)
	{
		MainGame game = player.scene.game;
		Run.GameOver(player);
		Advertisement.ready = ready;
		Advertisement.result = result;
		game.UIButton_GameOverYES();
		player.Wait(Player.Step);
		Assert.True(game.canvasGamePlay.enabled && game.canvasGameCount.enabled && game.canvasGameOver.enabled == false);
		Assert.Equal(100f, MainGame.playerEnergy);
		Assert.Equal(coins, PlayerPrefs.GetInt("datMyCoins"));
	}

	[Fact]
	public void PauseStopsTheBodyNoResumesAndYesQuitsToTheMainMenu()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		game.UIButton_MainMenu();
		// Read after pausing, so a second's wait must leave z exactly as is; after resuming, 0.2 s
		// must move it on, and quitting puts the body back at z 2.
		float z = game.rbTransform.position.z;
		player.Wait(1f);
		Assert.True(game.canvasPauseMenu.enabled);
		Assert.Equal(z, game.rbTransform.position.z);
		game.UIButton_PauseNO();
		player.Wait(0.2f);
		Assert.True(game.canvasGamePlay.enabled);
		Assert.True(game.rbTransform.position.z > z);
		game.UIButton_MainMenu();
		game.UIButton_PauseYES();
		Assert.True(game.canvasMainMenu.enabled && game.canvasPauseMenu.enabled == false);
		Assert.Equal(2f, game.rbTransform.position.z);
	}
}
