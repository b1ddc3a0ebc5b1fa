using System;

/// <summary>
/// The web API's reply: success, and the app's data.
/// </summary>
[Serializable]
public class Result
{
	public bool success;
	public AppData data;
}
