// Stand-in for the engine's physics (UnityEngine), plain: colliders are axis-aligned boxes whose
// centre turns with the transform's rotation; bodies fall, move and are pushed out of the boxes
// they overlap. Only the members that the game's scripts and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public class BoxCollider : Component
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal Vector3 worldCenter => transform.position + transform.rotation * center;
	}

	public class Collision
	{
		public Vector3 relativeVelocity;
		public BoxCollider collider;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		internal bool sleeping;
		internal List<BoxCollider> contacts = new List<BoxCollider>();

		public Quaternion rotation
		{
			get => transform.rotation;
			set => transform.rotation = value;
		}

		public void WakeUp()
		{
			sleeping = false;
		}

		/// <summary>
		/// A sleeping body keeps still until it is woken.
		/// </summary>
		public void Sleep()
		{
			sleeping = true;
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// True when the ray meets a box on the mask's layers within maxDistance; a box that holds the
		/// origin is not met.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			foreach (BoxCollider box in Boxes().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0))
			{
				Vector3 center = box.worldCenter;
				float enter = float.NegativeInfinity;
				float exit = float.PositiveInfinity;
				for (int axis = 0; axis < 3; axis++)
				{
					float low = center[axis] - box.size[axis] / 2f - origin[axis];
					float high = low + box.size[axis];
					if (direction[axis] == 0f)
					{
						if (low > 0f || high < 0f)
						{
							exit = float.NegativeInfinity;
						}
						continue;
					}
					enter = Math.Max(enter, Math.Min(low / direction[axis], high / direction[axis]));
					exit = Math.Min(exit, Math.Max(low / direction[axis], high / direction[axis]));
				}
				if (enter >= 0f && enter <= exit && enter <= maxDistance)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves each awake body by gravity and its velocity, then pushes its box out of each box it
		/// overlaps along the least overlap, zeroing its velocity on that axis. A box it did not touch
		/// the step before sends OnCollisionEnter with the velocity before the push.
		/// </summary>
		public static void Simulate(float step)
		{
			foreach (GameObject body in GameObject.scene.ToArray())
			{
				Rigidbody rb = body.GetComponent<Rigidbody>();
				BoxCollider own = body.GetComponent<BoxCollider>();
				if (rb == null || rb.sleeping || body.activeSelf == false)
				{
					continue;
				}
				rb.velocity = rb.velocity + gravity * step;
				body.transform.position = body.transform.position + rb.velocity * step;
				List<BoxCollider> touching = new List<BoxCollider>();
				foreach (BoxCollider other in Boxes().Where(box => box != own))
				{
					Vector3 offset = own.worldCenter - other.worldCenter;
					Vector3 overlap = (own.size + other.size) * 0.5f - new Vector3(Math.Abs(offset.x), Math.Abs(offset.y), Math.Abs(offset.z));
					int axis = overlap.x < overlap.y ? (overlap.x < overlap.z ? 0 : 2) : (overlap.y < overlap.z ? 1 : 2);
					if (overlap[axis] <= 0f)
					{
						continue;
					}
					Vector3 push = Vector3.zero;
					push[axis] = offset[axis] < 0f ? -overlap[axis] : overlap[axis];
					body.transform.position = body.transform.position + push;
					Vector3 before = rb.velocity;
					Vector3 after = before;
					after[axis] = 0f;
					rb.velocity = after;
					touching.Add(other);
					if (rb.contacts.Contains(other) == false)
					{
						body.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = before, collider = other });
					}
				}
				rb.contacts = touching;
			}
		}

		private static IEnumerable<BoxCollider> Boxes() => GameObject.scene.Where(o => o.activeSelf).Select(o => o.GetComponent<BoxCollider>()).Where(box => box != null);
	}
}
