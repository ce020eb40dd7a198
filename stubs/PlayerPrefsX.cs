// Stand-in for the PlayerPrefsX plug-in (not served by any registry): float arrays kept in
// PlayerPrefs as one string, exact for any float in any culture.
using System;
using System.Globalization;
using UnityEngine;

public static class PlayerPrefsX
{
	public static void SetFloatArray(string key, float[] floatArray)
	{
		PlayerPrefs.SetString(key, string.Join(" ", Array.ConvertAll(floatArray, f => f.ToString("R", CultureInfo.InvariantCulture))));
	}

	/// <summary>An unset key gives an empty array.</summary>
	public static float[] GetFloatArray(string key)
	{
		string data = PlayerPrefs.GetString(key);
		return data.Length == 0 ? new float[0] : Array.ConvertAll(data.Split(' '), s => float.Parse(s, CultureInfo.InvariantCulture));
	}
}
