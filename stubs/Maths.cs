// Stand-in for the engine's maths (UnityEngine): only the members that the game's scripts and the
// example host call. Rotations hand on to System.Numerics, random numbers to System.Random.
using System;
using Numerics = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);

		public float magnitude => ToNumerics().Length();

		public float this[int axis]
		{
			get
			{
				return axis == 0 ? x : axis == 1 ? y : z;
			}
			set
			{
				if (axis == 0)
				{
					x = value;
				}
				else if (axis == 1)
				{
					y = value;
				}
				else
				{
					z = value;
				}
			}
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		/// <summary>
		/// Moves current toward target as a critically damped spring that settles in about smoothTime,
		/// over one Time.deltaTime.
		/// </summary>
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			float omega = 2f / smoothTime;
			float decay = MathF.Exp(-omega * Time.deltaTime);
			Vector3 change = current - target;
			Vector3 spring = (currentVelocity + change * omega) * Time.deltaTime;
			currentVelocity = (currentVelocity - spring * omega) * decay;
			return target + (change + spring) * decay;
		}

		/// <summary>
		/// Turns the direction of a toward b by the share t of the angle between them, and blends the
		/// length; nearly parallel vectors are blended straight.
		/// </summary>
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			float length = a.magnitude + (b.magnitude - a.magnitude) * t;
			Numerics.Vector3 from = Numerics.Vector3.Normalize(a.ToNumerics());
			Numerics.Vector3 to = Numerics.Vector3.Normalize(b.ToNumerics());
			float angle = MathF.Acos(Math.Clamp(Numerics.Vector3.Dot(from, to), -1f, 1f));
			if (float.IsNaN(angle) || MathF.Sin(angle) < 1E-05f)
			{
				return a + (b - a) * t;
			}
			Numerics.Vector3 direction = (from * MathF.Sin((1f - t) * angle) + to * MathF.Sin(t * angle)) / MathF.Sin(angle);
			return FromNumerics(direction * length);
		}

		internal Numerics.Vector3 ToNumerics() => new Numerics.Vector3(x, y, z);
		internal static Vector3 FromNumerics(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
	}

	public struct Quaternion
	{
		private const float Radians = MathF.PI / 180f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		/// <summary>
		/// Turns z degrees about z, then x about x, then y about y.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) => From(Numerics.Quaternion.CreateFromYawPitchRoll(y * Radians, x * Radians, z * Radians));
		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(Numerics.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), t));
		internal static Quaternion AngleAxis(float angle, Vector3 axis) => From(Numerics.Quaternion.CreateFromAxisAngle(Numerics.Vector3.Normalize(axis.ToNumerics()), angle * Radians));

		public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.ToNumerics() * b.ToNumerics());
		public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.FromNumerics(Numerics.Vector3.Transform(point.ToNumerics(), rotation.ToNumerics()));

		private Numerics.Quaternion ToNumerics() => new Numerics.Quaternion(x, y, z, w);
		private static Quaternion From(Numerics.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
	}

	public static class Mathf
	{
		public static float Floor(float f) => MathF.Floor(f);
		public static int RoundToInt(float f) => (int)MathF.Round(f);
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1f, 1f, 1f, 1f);
	}

	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

		/// <summary>
		/// An opaque colour of random hue, saturation and value, each within its bounds.
		/// </summary>
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
		{
			float hue = Range(hueMin, hueMax) * 6f;
			float saturation = Range(saturationMin, saturationMax);
			float value = Range(valueMin, valueMax);
			Func<float, float> channel = n =>
			{
				float k = (n + hue) % 6f;
				return value - value * saturation * Math.Clamp(Math.Min(k, 4f - k), 0f, 1f);
			};
			return new Color(channel(5f), channel(3f), channel(1f), 1f);
		}
	}
}
