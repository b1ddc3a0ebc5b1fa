using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Files, folders and JSON.
/// </summary>
public static class IOHelper
{
	/// <summary>
	/// The object read from the JSON text, or null when the text is no valid JSON.
	/// </summary>
	public static object DeserializeObject<T> (string text)
	{
		try {
			return JsonConvert.DeserializeObject<T> (text);
		} catch (JsonException) {
			return null;
		}
	}

	public static string SerializeObject (object value)
	{
		return JsonConvert.SerializeObject (value);
	}

	public static void CreateDirectory (string path)
	{
		Directory.CreateDirectory (path);
	}

	public static bool IsDirectoryExists (string path)
	{
		return Directory.Exists (path);
	}

	public static bool IsFileExists (string path)
	{
		return File.Exists (path);
	}

	public static string ReadText (string path)
	{
		return File.ReadAllText (path);
	}

	public static void WriteText (string path, string text)
	{
		File.WriteAllText (path, text);
	}
}
