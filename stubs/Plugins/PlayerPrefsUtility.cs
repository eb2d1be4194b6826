// Stand-in for the PlayerPrefsUtility helper: dictionaries kept in PlayerPrefs as JSON.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsUtility
{
    public static Dictionary<K, V> LoadDict<K, V>(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return new Dictionary<K, V>();
        }
        return JsonSerializer.Deserialize<Dictionary<K, V>>(PlayerPrefs.GetString(key));
    }

    public static void SaveDict<K, V>(string key, Dictionary<K, V> dict)
    {
        PlayerPrefs.SetString(key, JsonSerializer.Serialize(dict));
        PlayerPrefs.Save();
    }
}
