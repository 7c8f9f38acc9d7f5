// Stand-in for UnityEngine's value types and maths (the engine is not rebuilt here): Vector2,
// Vector3, Quaternion, Color, Mathf and Random do their real work.
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2 (0, 0); } }
		public static Vector2 up { get { return new Vector2 (0, 1); } }
		public static Vector2 right { get { return new Vector2 (1, 0); } }

		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y); } }

		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2 (a.x - b.x, a.y - b.y); }
		public static Vector2 operator * (Vector2 v, float f) { return new Vector2 (v.x * f, v.y * f); }
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }
		public static Vector3 down { get { return new Vector3 (0, -1, 0); } }
		public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }

		// Axis 0, 1 or 2, for the physics.
		public float this [int axis] {
			get { return axis == 0 ? x : axis == 1 ? y : z; }
			set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; }
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 v) { return new Vector3 (-v.x, -v.y, -v.z); }
		public static Vector3 operator * (Vector3 v, float f) { return new Vector3 (v.x * f, v.y * f, v.z * f); }

		public override string ToString () { return string.Format ("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z); }
	}

	public struct Quaternion {
		public float x, y, z, w;

		/// <summary>
		/// In this stub the constructor is internal, unlike Unity, where it is public.
		/// </summary>
		internal Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		// Turns about z, then x, then y, by angles in degrees.
		public static Quaternion Euler (float x, float y, float z) {
			double r = Math.PI / 360;
			double cx = Math.Cos (x * r), sx = Math.Sin (x * r);
			double cy = Math.Cos (y * r), sy = Math.Sin (y * r);
			double cz = Math.Cos (z * r), sz = Math.Sin (z * r);
			return new Quaternion ((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
			                       (float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color (float r, float g, float b) : this (r, g, b, 1f) { }
	}

	public static class Mathf {
		public static float Abs (float f) { return Math.Abs (f); }
		// As the engine's: 1 for zero.
		public static float Sign (float f) { return f >= 0f ? 1f : -1f; }
		public static float Sin (float f) { return (float)Math.Sin (f); }
	}

	public static class Random {
		static System.Random random = new System.Random ();

		// The maximum is excluded.
		public static int Range (int min, int max) { return max <= min ? min : random.Next (min, max); }
		// Both ends are included.
		public static float Range (float min, float max) { return min + (max - min) * random.Next (0x1000001) / 0x1000000; }
	}
}
