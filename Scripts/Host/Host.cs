// The host example: plays the engine's part for the AR scene. It builds the objects that the
// scene and its prefabs hold, named as the scripts look them up, runs the frames, and turns
// commands (the camera, the pointer, the device) into the engine's calls. It is no part of the app.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using EasyAR;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Host
{
	const float FrameSeconds = 0.02f;

	/// <summary>Host &lt;package&gt; &lt;server base URL&gt; [data folder]</summary>
	public static void Main (string[] args)
	{
		if (args.Length < 2) {
			Console.Error.WriteLine ("usage: Host <package> <server base URL> [data folder]");
			Environment.Exit (2);
		}
		if (args.Length > 2) {
			Application.persistentDataPath = System.IO.Path.GetFullPath (args [2]);
		}
		Build (args [0], args [1]);
		Engine.Frame (FrameSeconds);
		for (string line; (line = Console.ReadLine ()) != null;) {
			Console.Write (Run (line));
			if (line.Trim () == "quit") {
				break;
			}
		}
	}

	/// <summary>
	/// Points the scripts at the server, sets the package as the menu scene does, and builds the
	/// scene and its prefabs; the scene starts at the first frame.
	/// </summary>
	public static void Build (string package, string serverBase)
	{
		// API calls go under /ar, where the app server in the stubs answers checkAppByPackage and
		// getApp; files are fetched from the base URL itself.
		Utils.API_SERVER = serverBase + "/ar";
		Utils.RES_SERVER = serverBase;
		// The package is set before SceneAR is added because the stub runs a component's Awake and
		// OnEnable inside AddComponent, before the canvas and the rest exist. Only SceneAR's
		// Start, at the first frame, can find them.
		SceneAR.package = package;

		Add (null, "SceneScript", typeof(SceneAR));
		GameObject canvas = Add (null, "Canvas");
		// On the second call Add finds the NormalMenu object that the first call made and reuses
		// it, so all four buttons share one menu.
		foreach (string button in new[] { "ButtonBack", "ButtonHelp", "ButtonPin", "ButtonCapture" }) {
			Add (canvas, "NormalMenu/" + button);
		}
		foreach (string button in new[] { "ButtonBack", "ButtonUnPin", "ButtonCapture", "ButtonZoomIn", "ButtonZoomOut", "ButtonLeft", "ButtonRight" }) {
			Add (canvas, "ControlMenu/" + button);
		}
		Add (canvas, "Scanning");
		Add (canvas, "FingerTips/TipsBackground");
		Add (canvas, "UpdateTips/ProgressBar", typeof(Slider));
		// The panels are hidden after their children are built. Transform.Find still reaches an
		// inactive object; GameObject.Find would not.
		canvas.transform.Find ("FingerTips").gameObject.SetActive (false);
		canvas.transform.Find ("UpdateTips").gameObject.SetActive (false);
		Add (null, "AR/ImageTracker", typeof(ImageTrackerBehaviour));
		Add (null, "CaptureAndSave", typeof(CaptureAndSave));
		Add (null, "Main Camera", typeof(Camera)).transform.localPosition = new Vector3 (0, 0, -10);
		Add (null, "EasyTouch", typeof(TapHandler));

		// Prefab registers the object as a prefab before adding the component, so nothing on it or
		// built below it gets Awake; the scripts work on copies made by Instantiate.
		GameObject target = Prefab ("Prefabs/ImageTarget", "ImageTarget", typeof(MyImageTargetBehaviour));
		// Objects has no children, so this reaches only the four gesture scripts and disables
		// them. Transform is not a Behaviour and stays as it is.
		foreach (Behaviour gesture in Add (target, "Objects", typeof(QuickPinch), typeof(QuickTwist), typeof(QuickDrag), typeof(TwoDragMe)).GetComponentsInChildren<Behaviour> (true)) {
			gesture.enabled = false;
		}
		foreach (string video in new[] { "VideoNew", "VideoSideBySide", "VideoTopBottom" }) {
			Prefab ("Prefabs/Items/" + video, video, typeof(VideoPlayer), typeof(ItemVideoNew));
		}
		Prefab ("Prefabs/Items/Video", "Video", typeof(VideoPlayerBehaviour), typeof(ItemVideo));
		Prefab ("Prefabs/Items/ModelOBJ", "ModelOBJ", typeof(MeshFilter), typeof(Renderer), typeof(ItemModelOBJ));
		Add (Prefab ("Prefabs/Items/Image", "Image"), "ImageContent", typeof(Renderer), typeof(ItemImage));
		GameObject buttonItem = Prefab ("Prefabs/Items/Button", "Button");
		Add (buttonItem, "ImageButton", typeof(Renderer), typeof(ItemImage), typeof(UnityEngine.Collider));
		Add (buttonItem, "TextContent", typeof(TextMesh), typeof(ItemText));
		Add (Prefab ("Prefabs/Items/Text", "Text"), "TextContent", typeof(TextMesh), typeof(ItemText));
		GameObject popup = Prefab ("Prefabs/PopupWindowOne", "PopupWindowOne");
		Add (popup, "Title", typeof(Text));
		Add (popup, "Content", typeof(Text));
		Add (popup, "ButtonLeft");
		Add (popup, "ButtonRight/Text", typeof(Text));
	}

	// The object at that path under parent (or a root), made where missing, with the components.
	static GameObject Add (GameObject parent, string path, params Type[] components)
	{
		// With no parent, the first name is never looked up and always makes a new root, so each
		// root path must be added only once.
		Transform at = parent == null ? null : parent.transform;
		// An empty path gives no names, so the components go on the parent itself; Prefab relies
		// on this.
		foreach (string name in path.Split (new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
			Transform child = at == null ? null : at.Find (name);
			if (child == null) {
				child = new GameObject (name).transform;
				// SetParent keeps the world pose. Every parent here sits at the origin with no
				// turn and no scale, so the new child's local pose stays at zero.
				child.SetParent (at);
			}
			at = child;
		}
		foreach (Type component in components) {
			// Each AddComponent syncs the object, so on an active scene object every component's
			// Awake and OnEnable run at once, in the listed order.
			at.gameObject.AddComponent (component);
		}
		return at.gameObject;
	}

	static GameObject Prefab (string path, string name, params Type[] components)
	{
		GameObject prefab = new GameObject (name);
		Resources.Register (path, prefab);
		return Add (prefab, "", components);
	}

	/// <summary>Runs one command, then a frame; returns what it prints.</summary>
	public static string Run (string line)
	{
		// The line splits into at most two parts: "tap 10 20" gives the command tap and the
		// argument "10 20". A bare word leaves the argument null.
		string[] words = line.Trim ().Split (new[] { ' ' }, 2);
		string argument = words.Length > 1 ? words [1] : null;
		string output = "";
		switch (words [0]) {
		case "see":
			GameObject.Find ("AR/ImageTracker").GetComponent<ImageTrackerBehaviour> ().See (argument);
			break;
		case "click":
		case "down":
		case "up":
			// GameObject.Find returns only active scene objects, so a hidden button or any part of
			// a prefab is reported as missing.
			GameObject go = GameObject.Find (argument);
			EventTrigger trigger = go == null ? null : go.GetComponent<EventTrigger> ();
			if (trigger == null) {
				// Returning here skips the frame, so a failed pointer command changes nothing.
				return "no active object with a listener: " + argument + "\n";
			}
			if (words [0] == "click") {
				trigger.OnPointerClick (new PointerEventData ());
			} else if (words [0] == "down") {
				trigger.OnPointerDown (new PointerEventData ());
			} else {
				trigger.OnPointerUp (new PointerEventData ());
			}
			break;
		case "orient":
			// Enum.Parse is case-sensitive and throws on an unknown name; Run does not catch it.
			Input.deviceOrientation = (DeviceOrientation)Enum.Parse (typeof(DeviceOrientation), argument);
			break;
		case "tap":
			// The invariant culture makes "540 960.5" parse with a dot. With fewer than two
			// numbers, reading xy [1] fails.
			float[] xy = argument.Split (' ').Select (n => float.Parse (n, CultureInfo.InvariantCulture)).ToArray ();
			UnityEngine.Object.FindObjectOfType<TapHandler> ().TapMe (new Gesture { position = new Vector2 (xy [0], xy [1]) });
			break;
		// For example, "frames 3 0.5" runs three frames of half a second each, then returns
		// without the extra frame at the end of Run.
		case "frames":
			string[] counts = argument.Split (' ');
			for (int i = 0; i < int.Parse (counts [0]); i++) {
				Engine.Frame (float.Parse (counts [1], CultureInfo.InvariantCulture));
			}
			return output;
		case "dump":
			StringBuilder dump = new StringBuilder ("scene " + SceneManager.GetActiveScene ().name + "\n");
			foreach (GameObject root in SceneManager.GetActiveScene ().GetRootGameObjects ()) {
				Dump (root.transform, "", dump);
			}
			output = dump.ToString ();
			break;
		case "quit":
			// Destroying the roots runs OnDisable and OnDestroy of the scene's scripts, and no
			// frame follows.
			foreach (GameObject root in SceneManager.GetActiveScene ().GetRootGameObjects ()) {
				UnityEngine.Object.Destroy (root);
			}
			return "";
		default:
			// An unknown word or an empty line prints this list and runs no frame.
			return "commands: see [page], click|down|up <path>, orient <DeviceOrientation>, tap <x> <y>, frames <n> <seconds>, dump, quit\n";
		}
		Engine.Frame (FrameSeconds);
		return output;
	}

	// The active objects, each with its pose and what its item shows.
	static void Dump (Transform t, string indent, StringBuilder dump)
	{
		// This check comes before the recursion, so an inactive object hides its whole subtree,
		// active children included.
		if (!t.gameObject.activeSelf) {
			return;
		}
		// Each line gives the indent (two spaces per level), the name and the local pose in the
		// stub's Vector3 format, such as "Title pos(0, 0, 0) rot(90, 0, 0) scale(1, 1, 1)".
		dump.Append (indent + t.gameObject.name + " pos" + t.localPosition + " rot" + t.localEulerAngles + " scale" + t.localScale);
		TextMesh textMesh = t.GetComponent<TextMesh> ();
		Text text = t.GetComponent<Text> ();
		ItemImage image = t.GetComponent<ItemImage> ();
		ItemModelOBJ model = t.GetComponent<ItemModelOBJ> ();
		VideoPlayer video = t.GetComponent<VideoPlayer> ();
		VideoPlayerBehaviour arVideo = t.GetComponent<VideoPlayerBehaviour> ();
		Slider slider = t.GetComponent<Slider> ();
		dump.Append (textMesh != null ? " text=\"" + textMesh.text + "\"" : "");
		dump.Append (text != null ? " text=\"" + text.text + "\"" : "");
		dump.Append (image != null ? " url=" + image.url + " file=" + image.file : "");
		dump.Append (model != null ? " file=" + model.file : "");
		dump.Append (video != null ? " url=" + video.url : "");
		dump.Append (arVideo != null ? " url=" + arVideo.Path : "");
		dump.Append (slider != null ? " value=" + slider.value.ToString (CultureInfo.InvariantCulture) : "");
		dump.Append ("\n");
		for (int i = 0; i < t.childCount; i++) {
			Dump (t.GetChild (i), indent + "  ", dump);
		}
	}
}
