/*
 * Stores bools, Vector3s and Colors in PlayerPrefs, which natively holds only ints, floats and
 * strings. A bool becomes the int 1 or 0. A Vector3 or Color is split into one float entry per
 * component, named by appending "_x", "_y", "_z" or "_r", "_g", "_b", "_a" to the key. Set, Get
 * and Delete for a type must be given the same base key so the suffixed entries line up, and Save
 * writes pending PlayerPrefs changes to disk.
 */
using UnityEngine;

public class ArrayPrefs
{
	public static void SetBool(string key, bool value)
	{
		if(value)
			PlayerPrefs.SetInt(key, 1);
		else
			PlayerPrefs.SetInt(key, 0);
	}

	public static bool GetBool(string key)
	{
		// A missing key reads as 0 and so returns false, and any stored int other than 1 also
		// reads as false.
		return PlayerPrefs.GetInt(key) == 1;
	}

	public static bool GetBool(string key, bool defaultValue)
	{
		// The default is passed as 1 or 0, so a missing key returns defaultValue.
		return PlayerPrefs.GetInt(key, defaultValue?1:0) == 1;
	}

	public static void DeleteBool(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public static void SetVector3(string key, Vector3 value)
	{
		PlayerPrefs.SetFloat(key + "_x", value.x);
		PlayerPrefs.SetFloat(key + "_y", value.y);
		PlayerPrefs.SetFloat(key + "_z", value.z);
	}
	public static Vector3 GetVector3(string key)
	{
		return new Vector3() {
			x = PlayerPrefs.GetFloat(key + "_x"),
			y = PlayerPrefs.GetFloat(key + "_y"),
			z = PlayerPrefs.GetFloat(key + "_z")
		};
	}
	public static Vector3 GetVector3(string key, Vector3 defaultValue)
	{
		// Each component falls back on its own, so a vector with only some entries stored mixes
		// saved and default values.
		return new Vector3() {
			x = PlayerPrefs.GetFloat(key + "_x", defaultValue.x),
				y = PlayerPrefs.GetFloat(key + "_y", defaultValue.y),
				z = PlayerPrefs.GetFloat(key + "_z", defaultValue.z)
		};
	}
	public static void DeleteVector3(string key)
	{
		PlayerPrefs.DeleteKey(key + "_x");
		PlayerPrefs.DeleteKey(key + "_y");
		PlayerPrefs.DeleteKey(key + "_z");
	}
	
	public static void SetColor(string key, Color value)
	{
		PlayerPrefs.SetFloat(key + "_r", value.r);
		PlayerPrefs.SetFloat(key + "_g", value.g);
		PlayerPrefs.SetFloat(key + "_b", value.b);
		PlayerPrefs.SetFloat(key + "_a", value.a);
	}
	public static void DeleteColor(string key)
	{
		PlayerPrefs.DeleteKey(key + "_r");
		PlayerPrefs.DeleteKey(key + "_g");
		PlayerPrefs.DeleteKey(key + "_b");
		PlayerPrefs.DeleteKey(key + "_a");
	}
	
	public static Color GetColor(string key)
	{
		// A color that was never saved comes back as all zeros, which is transparent black.
		return new Color(){
			r = PlayerPrefs.GetFloat(key + "_r"),
			g = PlayerPrefs.GetFloat(key + "_g"),
			b = PlayerPrefs.GetFloat(key + "_b"),
			a = PlayerPrefs.GetFloat(key + "_a")
		};
	}
	public static Color GetColor(string key, Color defaultValue)
	{
		return new Color(){
			r = PlayerPrefs.GetFloat(key + "_r", defaultValue.r),
			g = PlayerPrefs.GetFloat(key + "_g", defaultValue.g),
			b = PlayerPrefs.GetFloat(key + "_b", defaultValue.b),
			a = PlayerPrefs.GetFloat(key + "_a", defaultValue.a)
		};
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
