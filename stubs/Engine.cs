// Stand-in for the engine's scene objects (UnityEngine): objects and components, time and touches
// set by the host, sounds with no device, and saved settings in a file. Only the members that the
// game's scripts and the example host call. Transforms have no parent: local and world are the same.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject
	{
		/// <summary>
		/// Every object of the scene; the host clears it to begin a new scene.
		/// </summary>
		public static List<GameObject> scene = new List<GameObject>();

		public string name;
		public string tag = "Untagged";
		public int layer;
		public readonly Transform transform;
		private bool active = true;
		private List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public bool activeSelf => active;

		public void SetActive(bool value)
		{
			active = value;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// Calls the method of that name, public or not, on every component that has one.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component component in components.ToArray())
			{
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, value == null ? null : new object[] { value }, null);
			}
		}
	}

	public class Component
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public bool CompareTag(string tag) => gameObject.tag == tag;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Vector3 localPosition
		{
			get => position;
			set => position = value;
		}

		public Quaternion localRotation
		{
			get => rotation;
			set => rotation = value;
		}

		public Vector3 localEulerAngles
		{
			set => rotation = Quaternion.Euler(value);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = Quaternion.AngleAxis(angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
	}

	/// <summary>
	/// No sound device: Play makes it playing until Stop.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public float pitch = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public class Canvas : Behaviour
	{
	}

	public class Material
	{
		public Vector2 mainTextureOffset;
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
	}

	public enum TouchPhase
	{
		Moved
	}

	public struct Touch
	{
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		/// <summary>
		/// The touches of this frame, fed by the host.
		/// </summary>
		public static Touch[] touches = new Touch[0];

		public static int touchCount => touches.Length;

		public static Touch GetTouch(int index) => touches[index];
	}

	/// <summary>
	/// Whole numbers kept in a file in the working directory, read and written on each call.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.txt";

		public static bool HasKey(string key) => Load().ContainsKey(key);

		public static int GetInt(string key) => Load().TryGetValue(key, out int value) ? value : 0;

		public static void SetInt(string key, int value)
		{
			Dictionary<string, int> prefs = Load();
			prefs[key] = value;
			File.WriteAllLines(FileName, prefs.Select(pref => pref.Key + "=" + pref.Value));
		}

		public static void DeleteAll()
		{
			File.Delete(FileName);
		}

		private static Dictionary<string, int> Load()
		{
			Dictionary<string, int> prefs = new Dictionary<string, int>();
			if (File.Exists(FileName))
			{
				foreach (string line in File.ReadAllLines(FileName))
				{
					string[] pair = line.Split('=');
					prefs[pair[0]] = int.Parse(pair[1]);
				}
			}
			return prefs;
		}
	}
}
