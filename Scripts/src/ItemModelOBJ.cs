using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads one item's OBJ model (its v and f lines) into the mesh and lays it out on the target.
/// </summary>
public class ItemModelOBJ : MonoBehaviour
{
	public Item item;
	public string file;
	bool isLoaded;

	void OnEnable ()
	{
		if (item != null && !isLoaded) {
			LoadModel ();
		}
	}

	void LoadModel ()
	{
		Mesh mesh = new Mesh ();
		if (File.Exists (file)) {
			List<Vector3> vertices = new List<Vector3> ();
			List<int> triangles = new List<int> ();
			foreach (string line in File.ReadAllLines (file)) {
				string[] parts = line.Split (new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length >= 4 && parts [0] == "v") {
					vertices.Add (new Vector3 (Number (parts [1]), Number (parts [2]), Number (parts [3])));
				} else if (parts.Length >= 4 && parts [0] == "f") {
					// A face of more than three corners becomes a fan of triangles.
					for (int i = 2; i + 1 < parts.Length; i++) {
						triangles.Add (Corner (parts [1]));
						triangles.Add (Corner (parts [i]));
						triangles.Add (Corner (parts [i + 1]));
					}
				}
			}
			mesh.vertices = vertices.ToArray ();
			mesh.triangles = triangles.ToArray ();
		}
		transform.GetComponent<MeshFilter> ().mesh = mesh;
		ItemImage.LayOut (transform, item, false);
		isLoaded = true;
	}

	static float Number (string text)
	{
		return float.Parse (text, CultureInfo.InvariantCulture);
	}

	// "7/1/3" is the vertex 7, counted from 1.
	static int Corner (string text)
	{
		return int.Parse (text.Split ('/') [0]) - 1;
	}
}
