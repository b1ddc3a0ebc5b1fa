/*
 * Holds a serializable title, content, url and a required flag.
 */
using System;

[Serializable]
public class UpdateData
{
	public string title = string.Empty;
	public string content = string.Empty;
	public string url = string.Empty;
	public bool require;
}
