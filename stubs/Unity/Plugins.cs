// Stand-ins for the AR scripts' plug-ins: the EasyAR SDK with its camera (the host names the page
// in view), EasyTouch's gesture components, and the capture plug-in (a blank picture is saved).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using UnityEngine;

namespace EasyAR
{
	public enum StorageType
	{
		App,
		Assets,
		Absolute
	}

	public class ImageTrackerBaseBehaviour : MonoBehaviour
	{
	}

	public class ImageTrackerBehaviour : ImageTrackerBaseBehaviour
	{
		readonly List<ImageTargetBaseBehaviour> targets = new List<ImageTargetBaseBehaviour> ();
		readonly List<ImageTargetBaseBehaviour> found = new List<ImageTargetBaseBehaviour> ();
		bool tracking = true;

		internal void Add (ImageTargetBaseBehaviour target)
		{
			targets.Add (target);
		}

		public void StartTrack ()
		{
			tracking = true;
		}

		/// <summary>Every found target is lost.</summary>
		public void StopTrack ()
		{
			See (null);
			tracking = false;
		}

		/// <summary>Host side, the camera: the page of that name is in view, or none (null).</summary>
		public void See (string pageName)
		{
			if (!tracking) {
				return;
			}
			foreach (ImageTargetBaseBehaviour target in found.ToArray ()) {
				if (target.Name != pageName || target == null) {
					found.Remove (target);
					target.Lose ();
				}
			}
			foreach (ImageTargetBaseBehaviour target in targets) {
				if (pageName != null && target.Name == pageName && target != null && !found.Contains (target)) {
					found.Add (target);
					target.Find ();
				}
			}
		}
	}

	public class ImageTargetBaseBehaviour : MonoBehaviour
	{
		public string Name;

		public event Action<ImageTargetBaseBehaviour> TargetFound;
		public event Action<ImageTargetBaseBehaviour> TargetLost;
		public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
		public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

		internal void Find ()
		{
			if (TargetFound != null) {
				TargetFound (this);
			}
		}

		internal void Lose ()
		{
			if (TargetLost != null) {
				TargetLost (this);
			}
		}
	}

	public class ImageTargetBehaviour : ImageTargetBaseBehaviour
	{
		public string Path;
		public StorageType Storage;
		public Vector2 Size;

		protected virtual void Awake ()
		{
		}

		protected virtual void Start ()
		{
		}

		/// <summary>
		/// EasyAR loads the image named by Path and Storage into the tracker and reports it through
		/// TargetLoad. This stub only lists the target for See, raises no TargetLoad, and returns
		/// true.
		/// </summary>
		public bool Bind (ImageTrackerBehaviour tracker)
		{
			tracker.Add (this);
			return true;
		}
	}

	public class VideoPlayerBehaviour : MonoBehaviour
	{
		public string Path;
		public float VideoScaleFactorBase;
		public bool IsOpen;

		public void Open ()
		{
			IsOpen = true;
		}

		/// <summary>Nothing plays here, so there is nothing to stop.</summary>
		public void Stop ()
		{
		}

		public void Close ()
		{
			IsOpen = false;
		}
	}
}

namespace HedgehogTeam.EasyTouch
{
	public class QuickPinch : MonoBehaviour
	{
	}

	public class QuickTwist : MonoBehaviour
	{
	}

	public class QuickDrag : MonoBehaviour
	{
	}

	public class Gesture
	{
		public Vector2 position;
	}
}

public class TwoDragMe : MonoBehaviour
{
}

public static class CaptureAndSaveEventListener
{
	public static event Action<string> onError;
	public static event Action<string> onSuccess;

	internal static void Raise (bool succeeded, string message)
	{
		Action<string> handler = succeeded ? onSuccess : onError;
		if (handler != null) {
			handler (message);
		}
	}
}

public class CaptureAndSave : MonoBehaviour
{
	/// <summary>Saves a blank picture of the screen's size into the album folder.</summary>
	public void CaptureAndSaveToAlbum ()
	{
		string path = System.IO.Path.Combine (Application.persistentDataPath, "Album", DateTime.Now.ToString ("yyyyMMddHHmmssfff") + ".png");
		try {
			Directory.CreateDirectory (System.IO.Path.GetDirectoryName (path));
			using (Bitmap picture = new Bitmap (Screen.width, Screen.height)) {
				picture.Save (path, ImageFormat.Png);
			}
		} catch (Exception e) {
			CaptureAndSaveEventListener.Raise (false, e.Message);
			return;
		}
		CaptureAndSaveEventListener.Raise (true, path);
	}
}
