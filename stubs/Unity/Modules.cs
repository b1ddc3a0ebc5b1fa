// Stand-in for the Unity engine's modules that the scripts use: UI, EventSystems, Networking
// (downloads at once over HTTP), WWW, SceneManagement and Video.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public byte[] bytes;
		public string error;

		public WWW (string url)
		{
			bytes = Download (url, out error);
		}

		public string text { get { return Encoding.UTF8.GetString (bytes ?? new byte[0]); } }

		/// <summary>The body, or null with error set on failure or a non-2xx status.</summary>
		internal static byte[] Download (string url, out string error)
		{
			error = null;
			try {
				using (WebClient client = new WebClient ()) {
					return client.DownloadData (url);
				}
			} catch (Exception e) {
				error = e.Message;
				return null;
			}
		}

		public void Dispose ()
		{
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data;

		public string text { get { return data == null ? null : Encoding.UTF8.GetString (data); } }
	}

	public class UnityWebRequest : IDisposable
	{
		public string url;
		public string error;
		public DownloadHandler downloadHandler = new DownloadHandler ();

		public static UnityWebRequest Get (string uri)
		{
			return new UnityWebRequest { url = uri };
		}

		/// <summary>
		/// Unity's Send returns before the download ends. In this stub the download finishes inside
		/// the call, so data and error are already set when it returns.
		/// </summary>
		public AsyncOperation Send ()
		{
			downloadHandler.data = WWW.Download (url, out error);
			return new AsyncOperation ();
		}

		public void Dispose ()
		{
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;

		public GameObject[] GetRootGameObjects ()
		{
			return GameObject.all.Where (g => g.inScene && g.transform.parent == null).ToArray ();
		}
	}

	public static class SceneManager
	{
		static Scene active;

		public static Scene GetActiveScene ()
		{
			return active;
		}

		/// <summary>Destroys the current scene's objects and records the new scene's name.</summary>
		public static void LoadScene (string sceneName)
		{
			foreach (GameObject go in active.GetRootGameObjects ()) {
				Object.Destroy (go);
			}
			// Unity loads the named scene's objects on a later frame. This stub only renames the
			// scene, at once, and gives it no objects of its own.
			active.name = sceneName;
		}

		public static AsyncOperation LoadSceneAsync (string sceneName)
		{
			LoadScene (sceneName);
			return new AsyncOperation ();
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
	}

	public class Slider : MonoBehaviour
	{
		public float value;
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}

	public class EventTrigger : MonoBehaviour
	{
		public virtual void OnPointerClick (PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown (PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp (PointerEventData eventData)
		{
		}
	}
}

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public string url;
	}
}
