// Stand-in for the Unity engine's math and colour types: vectors, quaternions (Euler angles in
// the engine's Z-X-Y order, 0..360), matrices and HTML colours.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }

		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }

		public static Vector3 right { get { return new Vector3 (1, 0, 0); } }

		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }

		public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }

		public float this [int index] {
			get { return index == 0 ? x : index == 1 ? y : z; }
		}

		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y + z * z); } }

		/// <summary>
		/// A zero vector gives NaN here; Unity's normalized returns the zero vector when the
		/// magnitude is very small.
		/// </summary>
		public Vector3 normalized { get { return this / magnitude; } }

		public static Vector3 operator + (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator - (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator * (Vector3 a, float d)
		{
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator / (Vector3 a, float d)
		{
			return new Vector3 (a.x / d, a.y / d, a.z / d);
		}

		public static Vector3 Scale (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Vector3 Cross (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static implicit operator Vector3 (Vector2 v)
		{
			return new Vector3 (v.x, v.y, 0);
		}

		public override string ToString ()
		{
			// The stub prints up to two decimals with trailing zeros dropped, so (1, 0.5, 0);
			// Unity prints a fixed number of decimals.
			return string.Format (CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion (0, 0, 0, 1); } }

		public static Quaternion operator * (Quaternion a, Quaternion b)
		{
			return new Quaternion (a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			Quaternion r = q * new Quaternion (v.x, v.y, v.z, 0) * Inverse (q);
			return new Vector3 (r.x, r.y, r.z);
		}

		public static Quaternion Inverse (Quaternion q)
		{
			return new Quaternion (-q.x, -q.y, -q.z, q.w);
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double half = angle * Math.PI / 360;
			float s = (float)Math.Sin (half);
			return new Quaternion (n.x * s, n.y * s, n.z * s, (float)Math.Cos (half));
		}

		/// <summary>Turns about z, then x, then y, as the engine does.</summary>
		public static Quaternion Euler (float x, float y, float z)
		{
			return AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);
		}

		public static Quaternion Euler (Vector3 euler)
		{
			return Euler (euler.x, euler.y, euler.z);
		}

		public Vector3 eulerAngles {
			get {
				// Columns of the rotation matrix; for R = Ry Rx Rz, m12 = -sin x.
				Vector3 c0 = this * Vector3.right, c1 = this * Vector3.up, c2 = this * Vector3.forward;
				double cosX = Math.Sqrt (c2.x * c2.x + c2.z * c2.z), x = Math.Atan2 (-c2.y, cosX);
				if (cosX > 1e-4) {
					return new Vector3 (Degrees (x), Degrees (Math.Atan2 (c2.x, c2.z)), Degrees (Math.Atan2 (c0.y, c1.y)));
				}
				return new Vector3 (Degrees (x), Degrees (Math.Atan2 (-c0.z, c0.x)), 0);
			}
		}

		static float Degrees (double radians)
		{
			float d = (float)(radians * 180 / Math.PI) % 360;
			return d < 0 ? (d + 360) % 360 : d;
		}

		public static Quaternion LookRotation (Vector3 forward, Vector3 upwards)
		{
			// The rotation whose matrix has the columns r, u, f.
			Vector3 f = forward.normalized, r = Vector3.Cross (upwards, f).normalized, u = Vector3.Cross (f, r);
			float trace = r.x + u.y + f.z, s;
			if (trace > 0) {
				s = (float)Math.Sqrt (trace + 1) * 2;
				return new Quaternion ((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
			} else if (r.x > u.y && r.x > f.z) {
				s = (float)Math.Sqrt (1 + r.x - u.y - f.z) * 2;
				return new Quaternion (s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			} else if (u.y > f.z) {
				s = (float)Math.Sqrt (1 + u.y - r.x - f.z) * 2;
				return new Quaternion ((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			s = (float)Math.Sqrt (1 + f.z - r.x - u.y) * 2;
			return new Quaternion ((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
		}
	}

	public struct Matrix4x4
	{
		/// <summary>
		/// Only the sixteen entries; Unity's matrix operations are absent.
		/// </summary>
		public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
	}

	public static class Mathf
	{
		public static float Cos (float f)
		{
			return (float)Math.Cos (f);
		}

		public static float Sin (float f)
		{
			return (float)Math.Sin (f);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public static Color white { get { return new Color (1, 1, 1, 1); } }

		public Color (float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public static class ColorUtility
	{
		/// <summary>#RGB, #RRGGBB or #RRGGBBAA; false otherwise.</summary>
		public static bool TryParseHtmlString (string htmlString, out Color color)
		{
			color = new Color ();
			// Unity also accepts #RGBA and colour names such as red. In this stub both give false
			// and an all-zero colour.
			if (htmlString == null || !htmlString.StartsWith ("#")) {
				return false;
			}
			string hex = htmlString.Substring (1);
			if (hex.Length == 3) {
				hex = string.Concat (hex.Select (c => new string (c, 2)));
			}
			if (hex.Length == 6) {
				hex += "FF";
			}
			uint v;
			if (hex.Length != 8 || !uint.TryParse (hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v)) {
				return false;
			}
			color = new Color ((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
			return true;
		}
	}
}
