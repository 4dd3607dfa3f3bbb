using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The host's player loop: Start once, then each 1/50 s FixedUpdate, the physics step and Update,
/// with the touches of a drag fed to Input.
/// </summary>
public class Player
{
	public const float Step = 0.02f;

	public readonly Scene scene;

	public Player(Scene scene)
	{
		this.scene = scene;
		Time.time = 0f;
		Time.deltaTime = Step;
		Input.touches = new Touch[0];
		scene.game.gameObject.SendMessage("Start");
	}

	public void Wait(float seconds)
	{
		for (int frame = Mathf.RoundToInt(seconds / Step); frame > 0; frame--)
		{
			Time.time += Step;
			scene.game.gameObject.SendMessage("FixedUpdate");
			Physics.Simulate(Step);
			scene.game.gameObject.SendMessage("Update");
		}
	}

	/// <summary>
	/// One touch moving dx, dy pixels a frame for that long.
	/// </summary>
	public void Drag(float dx, float dy, float seconds)
	{
		Input.touches = new Touch[] { new Touch { deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved } };
		Wait(seconds);
		Input.touches = new Touch[0];
	}

	/// <summary>
	/// How far the tube is turned about the run line, in degrees.
	/// </summary>
	public float TubeTurn()
	{
		Quaternion turn = scene.game.RotObj.localRotation;
		return MathF.Atan2(turn.z, turn.w) * 360f / MathF.PI;
	}

	public string Status()
	{
		MainGame game = scene.game;
		Vector3 body = game.rbTransform.position;
		return string.Format("t {0:0.00} | showing {1} | score {2} level {3} high {4} over {5} | energy {6} | playing {7} | body {8:0.0} {9:0.0} {10:0.0} | tube {11:0}",
			Time.time, Names<Canvas>(canvas => canvas.enabled), game.gameScoreText.text, game.playerLevelText.text, game.highScoreText.text,
			game.gameOverScoreText.text, MainGame.playerEnergy, Names<AudioSource>(sound => sound.isPlaying), body.x, body.y, body.z, TubeTurn());
	}

	/// <summary>
	/// The names of the scripts' fields of type T whose part is showing.
	/// </summary>
	public string Names<T>(Func<T, bool> showing)
	{
		MonoBehaviour[] scripts = { scene.game, scene.body };
		return string.Join(",", scripts.SelectMany(script => script.GetType().GetFields().Where(field => field.FieldType == typeof(T) && showing((T)field.GetValue(script))).Select(field => field.Name)));
	}
}
