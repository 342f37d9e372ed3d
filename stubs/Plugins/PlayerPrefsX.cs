// Stands in for PlayerPrefsX, the plug-in for bool and bool-array preferences that GameManager
// calls. The values are kept in PlayerPrefs as ints, so they are saved with every other setting.
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static bool GetBool(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        return PlayerPrefs.HasKey(key) ? GetBool(key) : defaultValue;
    }

    // The array's length is kept under the key itself and each value under key_index.
    public static void SetBoolArray(string key, bool[] values)
    {
        PlayerPrefs.SetInt(key, values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            SetBool(key + "_" + i, values[i]);
        }
    }

    // Values past the saved length, or all of them when the key is absent, are defaultValue.
    public static bool[] GetBoolArray(string key, bool defaultValue, int size)
    {
        bool[] values = new bool[size];
        int savedLength = PlayerPrefs.GetInt(key, 0);
        for (int i = 0; i < size; i++)
        {
            values[i] = i < savedLength ? GetBool(key + "_" + i) : defaultValue;
        }
        return values;
    }
}
