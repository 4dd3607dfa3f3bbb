using System.Reflection;
using UnityEngine;

/// <summary>
/// The host's scene: creates the objects that MainGame's and rbCollision's public fields name and
/// assigns them, as the editor would. The body carries both scripts, a Rigidbody and a 1x1x1 box.
/// Floor pieces have a ground box tagged Floor, top at y -10 and 50 long; FloorDown pieces (the
/// drop) have none; Bridge pieces a narrow one, which carries the body across only when rolled near
/// the run line; obstacle pieces start inactive with an item box that blocks only some rolls.
/// </summary>
public class Scene
{
	public const int GroundLayer = 8;
	public const int ItemLayer = 9;

	public readonly MainGame game;
	public readonly rbCollision body;

	public Scene()
	{
		GameObject.scene.Clear();
		GameObject player = new GameObject("Body");
		player.AddComponent<BoxCollider>();
		body = player.AddComponent<rbCollision>();
		game = player.AddComponent<MainGame>();
		body.rb = game.rb = player.AddComponent<Rigidbody>();
		game.rbTransform = player.transform;
		game.ground = 1 << GroundLayer;
		game.item = 1 << ItemLayer;
		Fill(game);
		Fill(body);
		// The countdown overlay is off in the editor; the script shows it.
		game.canvasGameCount.enabled = false;
	}

	private static void Fill(MonoBehaviour script)
	{
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.GetValue(script) is Transform[] pool)
			{
				for (int i = 0; i < pool.Length; i++)
				{
					pool[i] = Piece(field.Name, i);
				}
			}
			else if (field.FieldType == typeof(Material))
			{
				field.SetValue(script, new Material());
			}
			else if (field.GetValue(script) == null)
			{
				GameObject part = new GameObject(field.Name);
				field.SetValue(script, field.FieldType == typeof(Transform) ? part.transform : part.AddComponent(field.FieldType));
			}
		}
	}

	private static Transform Piece(string pool, int index)
	{
		GameObject piece = new GameObject(pool + index);
		if (pool == "FloorDown")
		{
			return piece.transform;
		}
		BoxCollider box = piece.AddComponent<BoxCollider>();
		if (pool == "Floor" || pool == "Bridge")
		{
			piece.tag = "Floor";
			piece.layer = GroundLayer;
			box.center = new Vector3(0f, -10.5f, 25f);
			box.size = new Vector3(pool == "Floor" ? 20f : 3f, 1f, 50f);
		}
		else
		{
			piece.layer = ItemLayer;
			box.center = new Vector3(0f, -8.5f, 0f);
			box.size = new Vector3(4f, 3f, 1f);
			piece.SetActive(false);
		}
		return piece.transform;
	}
}
