/*
 * Holds the stored settings: first-run and tip flags plus the saved apps. App reloads and saves it
 * as a whole.
 */
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Zip;
[Serializable]
public class Preference
{
	public bool isAddDemo = false;
	public bool isFirst = true;
	public bool fingerTips=true;
	public bool isFirstAR = true;
	public List<AppData> listApp = new List<AppData> ();
}
