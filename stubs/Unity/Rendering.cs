// Stand-in for the Unity engine's rendering, animation and physics parts: what the scripts set
// is kept; images are decoded (System.Drawing), rays are cast against box colliders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text;
		public int fontSize;
		public Color color;
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D (int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Decodes a PNG or JPG and takes its size; false on bad data.</summary>
		public bool LoadImage (byte[] data)
		{
			try {
				using (Bitmap image = new Bitmap (new MemoryStream (data))) {
					width = image.Width;
					height = image.Height;
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Renderer : Component
	{
		Material ownMaterial;

		public Material material {
			get { return ownMaterial ?? (ownMaterial = new Material ()); }
			set { ownMaterial = value; }
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;

		public Mesh sharedMesh {
			get { return mesh; }
			set { mesh = value; }
		}
	}

	public class AnimationClip : Object
	{
	}

	public class AnimationState
	{
		public AnimationClip clip;
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState> ();

		public void AddClip (AnimationClip clip, string newName)
		{
			states.Add (new AnimationState { clip = clip });
		}

		public void RemoveClip (AnimationClip clip)
		{
			states.RemoveAll (s => s.clip == clip);
		}

		public int GetClipCount ()
		{
			return states.Count;
		}

		/// <summary>Nothing plays here, so there is nothing to stop.</summary>
		public void Stop ()
		{
		}

		public IEnumerator GetEnumerator ()
		{
			return states.GetEnumerator ();
		}
	}

	/// <summary>A box of the given size about the object's origin, in its local space.</summary>
	public class Collider : Component
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray (Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Transform transform;
		public Collider collider;
		public float distance;
	}

	public static class Physics
	{
		/// <summary>Every active collider the ray crosses within maxDistance.</summary>
		public static RaycastHit[] RaycastAll (Ray ray, float maxDistance)
		{
			List<RaycastHit> hits = new List<RaycastHit> ();
			foreach (Component c in GameObject.Live ()) {
				Collider collider = c as Collider;
				if (collider == null) {
					continue;
				}
				// The ray in the collider's space, where t still counts world units.
				Vector3 o = collider.transform.InverseTransformPoint (ray.origin) - collider.center;
				Vector3 d = collider.transform.InverseTransformPoint (ray.origin + ray.direction) - collider.center - o;
				float near = 0, far = maxDistance;
				for (int i = 0; i < 3; i++) {
					float half = collider.size [i] / 2;
					if (Math.Abs (d [i]) < 1e-9) {
						far = Math.Abs (o [i]) > half ? -1 : far;
					} else {
						float t1 = (-half - o [i]) / d [i], t2 = (half - o [i]) / d [i];
						near = Math.Max (near, Math.Min (t1, t2));
						far = Math.Min (far, Math.Max (t1, t2));
					}
				}
				if (near <= far) {
					hits.Add (new RaycastHit { transform = collider.transform, collider = collider, distance = near });
				}
			}
			return hits.ToArray ();
		}
	}

	/// <summary>A perspective camera looking along its forward axis.</summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;

		public static Camera main {
			get { return Object.FindObjectOfType<Camera> (); }
		}

		public Ray ScreenPointToRay (Vector3 position)
		{
			float t = (float)Math.Tan (fieldOfView * Math.PI / 360);
			Vector3 direction = new Vector3 ((2 * position.x / Screen.width - 1) * t * Screen.width / Screen.height, (2 * position.y / Screen.height - 1) * t, 1);
			return new Ray (transform.position, transform.rotation * direction);
		}
	}
}
