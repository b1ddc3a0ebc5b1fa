using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
//yi ge app
[Serializable]
public class AppData
{
	public bool isUpdateAble;
	public string _id = string.Empty;
	public string name = string.Empty;
	public string owner = string.Empty;
	public string icon = string.Empty;
	public string package = string.Empty;
	public string update_at = string.Empty;
	/// <summary>
	/// Starts empty, so an app without pages loops over nothing.
	/// </summary>
	public List<Page> pages = new List<Page> ();
}
//yi ge app 里面可以有多个 page
[Serializable]
public class Page
{
	public string id = string.Empty;
	//web 需要
	public string name = string.Empty;
	public string path = string.Empty;
	public string _id = string.Empty;
	//app需要
	public List<Item> items = new List<Item> ();
}
//yi ge app 里面的 image video  音频 text
[Serializable]
public class Item
{
	public string id = string.Empty;
	public string type = string.Empty;
	//image or video
	public string name = string.Empty;
	public string url = string.Empty;
	public string zip = string.Empty;
	/// <summary>
	/// Prefix for a relative url in the video components; when empty they use Utils.RES_SERVER.
	/// </summary>
	public string from = string.Empty;
	/// <summary>
	/// ItemText lays out only when this is non-empty.
	/// </summary>
	public string _id = string.Empty;
	public string content = string.Empty;
	//text
	public string color = string.Empty;
	/// <summary>
	/// Used when the data gives no size; ItemText applies it unchanged.
	/// </summary>
	public int fontSize = 20;
	public string buttonType = string.Empty;
	public string buttonText = string.Empty;
	public string buttonContent = string.Empty;
	public string buttonBgImg = string.Empty;
	public bool transparent = false;
	public int videoType;
	//posision 
	public XYZ scale;
	public XYZ position;
	public XYZ rotation;
}
//editor units of an item's scale, position and rotation
[Serializable]
public class XYZ
{
	public double x;
	public double y;
	public double z;
}
/// <summary>
/// The stored preference (flags and apps, in Utils.PREFERENCE_FILENAME) and the scenes.
/// </summary>
public static class App
{
	static Preference _preference;

	public static Preference preference {
		get {
			if (_preference == null) {
				if (IOHelper.IsFileExists (Utils.PREFERENCE_FILENAME)) {
					_preference = (Preference)IOHelper.DeserializeObject<Preference> (IOHelper.ReadText (Utils.PREFERENCE_FILENAME));
				}
				if (_preference == null) {
					_preference = new Preference ();
				}
			}
			return _preference;
		}
	}

	public static GameObject prefabPopupWindowOne {
		get { return (GameObject)Resources.Load ("Prefabs/PopupWindowOne"); }
	}

	public static AppData FindApp (string package)
	{
		return preference.listApp.Find (app => app.package == package);
	}

	/// <summary>
	/// Replaces the stored app of the same package, or appends it, then saves.
	/// </summary>
	public static void AddApp (AppData appData)
	{
		int index = preference.listApp.FindIndex (app => app.package == appData.package);
		if (index >= 0) {
			preference.listApp [index] = appData;
		} else {
			preference.listApp.Add (appData);
		}
		Save ();
	}

	public static void SetFingerTips (bool on)
	{
		preference.fingerTips = on;
		Save ();
	}

	public static void SetIsFirstAR (bool on)
	{
		preference.isFirstAR = on;
		Save ();
	}

	public static IEnumerator LoadScene (string name)
	{
		yield return SceneManager.LoadSceneAsync (name);
	}

	static void Save ()
	{
		IOHelper.CreateDirectory (Utils.PREFERENCE_DIR);
		IOHelper.WriteText (Utils.PREFERENCE_FILENAME, IOHelper.SerializeObject (preference));
	}
}
