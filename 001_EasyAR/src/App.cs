using UnityEngine;
using System;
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
