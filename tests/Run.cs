using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The scripts, the stand-in and the example share static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scene and player loop as the program does.
/// </summary>
public static class Run
{
	/// <summary>
	/// A first start: no saved settings, an ad ready that will be finished.
	/// </summary>
	public static Player Start()
	{
		PlayerPrefs.DeleteAll();
		Advertisement.ready = true;
		Advertisement.result = ShowResult.Finished;
		return new Player(new Scene());
	}

	/// <summary>
	/// Presses play and runs the loop that long; play begins at 4 s.
	/// </summary>
	public static Player Play(float seconds)
	{
		Player player = Start();
		player.scene.game.UIButton_PlayGame();
		player.Wait(seconds);
		return player;
	}

	/// <summary>
	/// Runs past the countdown, then the energy runs out and the game-over screen shows.
	/// </summary>
	public static void GameOver(Player player)
	{
		player.Wait(5.2f);
		MainGame.playerEnergy = 0f;
		player.Wait(Player.Step);
		Assert.True(player.scene.game.canvasGameOver.enabled);
	}
}
