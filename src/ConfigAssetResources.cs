/*
 * Lazily creates one shared instance that returns config JSON by name. It reads a .json file under
 * the persistent data folder's ConfigAssets directory when present and otherwise the bundled
 * Resources text asset, then wraps the text as the value of a "Data" property.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ConfigAssetResources
{
    private const string path = "Config/Assets/";
    /// <summary>
    /// Caches the first result for each name for the rest of the run; later edits to the files are
    /// not picked up.
    /// </summary>
    public static readonly Dictionary<string, string> TextAssets = new Dictionary<string, string>();
    private static ConfigAssetResources unique;

    private ConfigAssetResources()
    {
    }

    public static ConfigAssetResources Instance
    {
        get
        {
            if (unique == null)
                unique = new ConfigAssetResources();

            return unique;
        }
    }

    public string Get(string name)
    {
        string json;
        if (!TextAssets.TryGetValue(name, out json))
        {
            var configPath = Application.persistentDataPath + "/ConfigAssets/";
            var dataConfigPath = configPath + name + ".json";

            if (Directory.Exists(configPath))
            {
                if (File.Exists(dataConfigPath))
                {
                    // A file containing [1,2] is returned as {"Data":[1,2]}.
                    json = "{\"Data\":" + File.ReadAllText(dataConfigPath) + "}";
                }
                else
                {
                    json = "{\"Data\":" + Resources.Load<TextAsset>(path + name).text + "}";
                }
            }
            else
            {
                json = "{\"Data\":" + Resources.Load<TextAsset>(path + name).text + "}";
            }

            TextAssets.Add(name, json);
        }

        return json;
    }

    public string Get(Tables table)
    {
        // The enum member's name is used as the config name.
        return Get(table.ToString());
    }
}
