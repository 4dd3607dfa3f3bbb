/*
 * Checks play as the body sees it: countdown, score and level, the level built ahead, steering,
 * jumping, hits and energy. Tests drive frames with Player.Wait and Drag, or step Physics.Simulate
 * alone; the helpers place the body, add item-layer boxes and report which sounds a hit starts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
	[Fact]
	public void CountdownCountsOnceASecondWithADubTrackAndPlayBeginsAtFour()
	{
		Player player = Run.Play(0.5f);
		MainGame game = player.scene.game;
		Assert.True(game.canvasGameCount.enabled && game.musicDub1.isPlaying);
		// Stopped so only a later play counts; each second plays sfxCount once, and it is stopped
		// again so the next second can be told apart.
		game.sfxCountFinal.Stop();
		for (int count = 3; count > 0; count--)
		{
			Assert.False(game.sfxCount.isPlaying);
			player.Wait(1f);
			Assert.True(game.sfxCount.isPlaying);
			game.sfxCount.Stop();
		}
		Assert.False(game.sfxCountFinal.isPlaying);
		Assert.Equal(2f, game.rbTransform.position.z);
		player.Wait(1f);
		Assert.True(game.sfxCountFinal.isPlaying);
		Assert.True(game.rbTransform.position.z > 2f);
		Assert.True(game.canvasGameCount.enabled);
		player.Wait(1f);
		Assert.False(game.canvasGameCount.enabled);
	}

	[Fact]
	public void ScoreFollowsTheFurthestZAndLevelAndSpeedFollowTheScore()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		// Score is the rounded distance past z 2: 107 gives 105, moving back to 57 keeps 105, and
		// 407 gives 405, which reaches level 2 and then an rbSpeed of 10.
		Assert.Equal(Mathf.RoundToInt(game.rbTransform.position.z - 2f).ToString(), game.gameScoreText.text);
		Teleport(player, 107f);
		Assert.Equal("105", game.gameScoreText.text);
		Teleport(player, 57f);
		Assert.Equal("105", game.gameScoreText.text);
		Assert.Equal("1", game.playerLevelText.text);
		Teleport(player, 407f);
		Assert.Equal("2", game.playerLevelText.text);
		player.Wait(Player.Step);
		Assert.Equal(10f, MainGame.rbSpeed);
	}

	[Fact]
	public void LevelIsBuiltAheadWithObstaclesByLevelAndDropsOnlyAfterScore150()
	{
		Player player = null;
		MainGame game = null;
		for (int run = 0; run < 5; run++)
		{
			player = Run.Play(4.5f);
			game = player.scene.game;
			Teleport(player, 147f);
			player.Wait(0.3f);
			// Floor pieces reach 50 past their z, so the furthest must end at least 148 beyond the
			// camera; at score 145 no drop has left z 0.
			Assert.True(game.Floor.Max(floor => floor.position.z) + 50f >= game.mainCamera.position.z + 148f);
			Assert.All(game.FloorDown, drop => Assert.Equal(0f, drop.position.z));
		}
		Teleport(player, 397f);
		Assert.Equal("1", game.playerLevelText.text);
		Assert.DoesNotContain(game.Block5.Concat(game.Tube1).Concat(game.FanGate).Concat(game.SteelBall), item => item.gameObject.activeSelf);
		Teleport(player, 2407f);
		player.Wait(0.3f);
		Assert.Contains(game.Block5, item => item.gameObject.activeSelf);
		Assert.Contains(game.Tube1, item => item.gameObject.activeSelf);
		Assert.Contains(game.FloorDown, drop => game.Bridge.Any(bridge => drop.position.z > 0f && bridge.position.z == drop.position.z));
	}

	[Fact]
	public void SidewaysDragTurnsTheTubeByTheControlsSettingAtMostTwentyAFrame()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		float[] turns = { 1f, 2f, 4f };
		for (int controls = 1; controls <= 3; controls++)
		{
			game.UI_SaveSettingsControls(controls);
			float before = player.TubeTurn();
			player.Drag(10f, 0f, Player.Step);
			// One frame of 10 pixels must turn 1, 2 or 4 degrees for controls 1 to 3; TubeTurn
			// gives twice atan2(z, w) in degrees.
			Assert.Equal(turns[controls - 1], player.TubeTurn() - before, 2);
		}
		float start = player.TubeTurn();
		player.Drag(-1000f, 0f, Player.Step);
		// A -1000 pixel drag turns just -20 in its frame, and the tube turns a further -18 in the
		// next frame with no touch.
		Assert.Equal(-20f, player.TubeTurn() - start, 2);
		player.Wait(Player.Step);
		Assert.Equal(-38f, player.TubeTurn() - start, 2);
	}

	[Fact]
	public void UpwardSwipeJumpsOnlyOnTheGroundThenTheHeadLooksBackAndTheCapsFold()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		// A swipe of 10, 30 plays no jump sound and one of 2, 30 does, setting upward velocity 10;
		// a swipe after 0.5 s in the air must not jump again.
		player.Drag(10f, 30f, Player.Step);
		Assert.False(game.RB_jump.isPlaying);
		player.Drag(2f, 30f, Player.Step);
		Assert.True(game.RB_jump.isPlaying);
		Assert.Equal(10f, game.rb.velocity.y);
		player.Wait(0.5f);
		Assert.True(game.rbTransform.position.y > -7f);
		Assert.Equal(0.5f, game.eyes.mainTextureOffset.y);
		Assert.True(game.Cap1.localRotation.x < -0.6f);
		game.RB_jump.Stop();
		player.Drag(0f, 30f, Player.Step);
		Assert.False(game.RB_jump.isPlaying);
	}

	[Fact]
	public void ItemWithinThreeAheadStopsTheDriveAndTheHitCostsTen()
	{
		Player player = Run.Play(4.5f);
		Transform body = player.scene.game.rbTransform;
		float z = body.position.z;
		// Boxes default to 1 wide, so a wall 2.5 ahead leaves 1.5 between faces; within a second
		// the body must gain less than 1 in z.
		Wall(body.position + new Vector3(0f, 0f, 2.5f));
		player.Wait(1f);
		Assert.True(body.position.z < z + 1f);
		Assert.Equal(90f, MainGame.playerEnergy);
		Assert.Matches("sfxHit[1-9]", player.Names<AudioSource>(sound => sound.isPlaying));
	}

	[Fact]
	public void HitsCostTenOnlyAtLowForwardSpeedNeverBelowZeroWithSoundsThatDoNotRepeat()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		Vector3 ahead = new Vector3(0f, 0f, 1.1f);
		Vector3 forward = new Vector3(0f, 0f, 9f);
		MainGame.playerEnergy = 15f;
		// The step moves the body 0.1 in x and 0.18 in z, so offset x 1.05 overlaps least, by
		// 0.05, and pushes sideways at no cost; straight ahead, 1.1 less 0.18 overlaps 0.08 in z
		// at speed 9 and costs 10.
		Assert.StartsWith("sfxHitGround", Hit(player, new Vector3(1.05f, 0f, 0.5f), new Vector3(5f, 0f, 9f)));
		Assert.Equal(15f, MainGame.playerEnergy);
		string last = Hit(player, ahead, forward);
		Assert.Matches("^sfxHit[1-9]$", last);
		Assert.Equal(5f, MainGame.playerEnergy);
		// From 5, thirty more hits must stop at 0, never repeating a sound twice running.
		for (int hit = 0; hit < 30; hit++)
		{
			string next = Hit(player, ahead, forward);
			Assert.Matches("^sfxHit[1-9]$", next);
			Assert.NotEqual(last, next);
			last = next;
		}
		Assert.Equal(0f, MainGame.playerEnergy);

		// Lifting 1 and stepping once drops the floor from the body's contacts, so falling at -12
		// from y -9.3 sinks about 0.04 into it as a new box, a ground hit; the wall 5 above is
		// never reached.
		game.rbTransform.position = game.rbTransform.position + new Vector3(0f, 1f, 0f);
		Physics.Simulate(Player.Step);
		game.rbTransform.position = new Vector3(0f, -9.3f, game.rbTransform.position.z);
		Assert.StartsWith("sfxHitGround", Hit(player, new Vector3(0f, 5f, 0f), new Vector3(0f, -12f, 0f)));
		game.UI_SaveSettingsMusic(3);
		Assert.Equal("", Hit(player, ahead, forward));
	}

	[Fact]
	public void BelowTheDropEnergyFallsFiveOnceASecond()
	{
		Player player = Run.Play(4.5f);
		Transform body = player.scene.game.rbTransform;
		// Below the drop the first frame costs 5; the next 5 comes by 1.1 s but not at 0.92 s.
		body.position = new Vector3(0f, -14f, body.position.z);
		player.Wait(Player.Step);
		Assert.Equal(95f, MainGame.playerEnergy);
		player.Wait(0.9f);
		Assert.Equal(95f, MainGame.playerEnergy);
		player.Wait(0.2f);
		Assert.Equal(90f, MainGame.playerEnergy);
	}

	[Fact]
	public void EnergyBarFillsInTwoHalvesAndFlashesRedOnlyOnADrop()
	{
		Player player = Run.Play(4.5f);
		MainGame game = player.scene.game;
		// Red is cleared before each frame so it must show after the cut to 30, not after the rise
		// to 80; 30 fills the top half to 30 of 50, and 80 fills the top and the lower to 30 of
		// 50.
		game.energyRED.color = new Color(0f, 0f, 0f, 0f);
		MainGame.playerEnergy = 30f;
		player.Wait(Player.Step);
		Assert.Equal(0.6f, game.gameEnergyBarTop.fillAmount, 3);
		Assert.Equal(0f, game.gameEnergyBarDown.fillAmount);
		Assert.Equal(1f, game.energyRED.color.r);
		game.energyRED.color = new Color(0f, 0f, 0f, 0f);
		MainGame.playerEnergy = 80f;
		player.Wait(Player.Step);
		Assert.Equal(1f, game.gameEnergyBarTop.fillAmount);
		Assert.Equal(0.6f, game.gameEnergyBarDown.fillAmount, 3);
		Assert.Equal(0f, game.energyRED.color.r);
	}

	/// <summary>
	/// Puts the body on the run line there, 2 past an obstacle's place, and runs a frame.
	/// </summary>
	private static void Teleport(Player player, float z)
	{
		player.scene.game.rbTransform.position = new Vector3(0f, -9.5f, z);
		player.Wait(Player.Step);
	}

	private static GameObject Wall(Vector3 position)
	{
		GameObject wall = new GameObject("wall");
		wall.layer = Scene.ItemLayer;
		wall.AddComponent<BoxCollider>();
		wall.transform.position = position;
		return wall;
	}

	/// <summary>
	/// One physics step of the body, at that velocity, into a new box that far from it; returns the
	/// sounds that the hit plays.
	/// </summary>
	private static string Hit(Player player, Vector3 offset, Vector3 velocity)
	{
		// Sounds are stopped first so only the hit's show, and the wall is turned off after the
		// step so later steps skip it.
		foreach (GameObject part in GameObject.scene)
		{
			part.GetComponent<AudioSource>()?.Stop();
		}
		GameObject wall = Wall(player.scene.game.rbTransform.position + offset);
		player.scene.game.rb.velocity = velocity;
		Physics.Simulate(Player.Step);
		wall.SetActive(false);
		return player.Names<AudioSource>(sound => sound.isPlaying);
	}
}
