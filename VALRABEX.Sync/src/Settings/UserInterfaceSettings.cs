/*
 * Keeps one user's interface settings as a name-to-value dictionary backed by a JSON file in the
 * data path, named after the user. The constructor stores the options and the user name before
 * loading, because the file path is built from both on first use and then cached. Every
 * SetProperty rewrites the whole file. Loading keeps booleans and integers as values and turns all
 * other JSON values into strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALRABEX.Sync.Settings
{
    public class UserInterfaceSettings
    {
        private GlobalOptions go;
        /// <summary>
        /// Falls back to GlobalOptions.SharedInstance when null was passed to the constructor.
        /// </summary>
        private GlobalOptions GO
        {
            get
            {
                if (go == null)
                {
                    go = GlobalOptions.SharedInstance;
                }
                return go;
            }
            set => go = value;
        }
        private string UserName { get; set; }
        private string settingsFilePath;
        /// <summary>
        /// The user name is put directly in front of "UI.json" with no separator, so user "admin"
        /// gives "adminUI.json". The path is fixed after the first read.
        /// </summary>
        private string SettingsFilePath
        {
            get
            {
                if (settingsFilePath == null)
                {
                    settingsFilePath = Path.Combine(GO.ResolveDataPath(""), UserName + "UI.json");
                }
                return settingsFilePath;
            }
        }
        private Dictionary<string, object> settings;

        public UserInterfaceSettings(GlobalOptions go, string userName)
        {
            GO = go;
            UserName = userName;
            LoadSettings();
        }

        /// <summary>
        /// Formats the stored value as a string, so a stored true comes back as "True"; returns
        /// null when the name is absent.
        /// </summary>
        public string GetProperty(string propName)
        {
            if (settings.ContainsKey(propName))
            {
                return $"{settings[propName]}";
            }
            return null;
        }

        /// <summary>
        /// The stored value must be a boolean, since a string or integer makes the cast throw; an
        /// absent name gives false.
        /// </summary>
        public bool GetBoolProperty(string propName)
        {
            if (settings.ContainsKey(propName))
            {
                return (bool)settings[propName];
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The file is written on every call, so several changes mean several full rewrites.
        /// </summary>
        public void SetProperty(string propName, object propValue)
        {
            settings[propName] = propValue;
            SaveSettings();
        }

        private void SaveJsonFile(string path, object obj)
        {
            var serializer = new JsonSerializer();
            var sw = new StreamWriter(path);
            JsonWriter jw = new JsonTextWriter(sw);
            jw.Formatting = Formatting.Indented;
            serializer.Serialize(jw, obj);
            sw.Close();
        }

        private JObject LoadJsonFile(string path)
        {
            JsonSerializer serializer = new JsonSerializer();
            StreamReader sr = new StreamReader(path);
            JsonReader reader = new JsonTextReader(sr);
            // The result is null when the file's root is not a JSON object.
            JObject res = serializer.Deserialize(reader) as JObject;
            sr.Close();
            return res;
        }

        private void LoadSettings()
        {
            settings = new Dictionary<string, object>();

            if (File.Exists(SettingsFilePath))
            {
                var rootToken = LoadJsonFile(SettingsFilePath);
                foreach (var jp in rootToken.Properties())
                {
                    JToken valueToken = jp.Value;
                    // Integers loaded here are held as long values; floats, strings, arrays and
                    // objects are kept as their text, so 1.5 becomes "1.5".
                    if ((valueToken.Type == JTokenType.Boolean) || (valueToken.Type == JTokenType.Integer))
                    {
                        // keep boolean and integer values as they are
                        settings[jp.Name] = ((JValue)jp.Value).Value;
                    }
                    else
                    {
                        // othervice convert value to string
                        settings[jp.Name] = $"{jp.Value}";
                    }
                }
            }
        }

        /// <summary>
        /// The whole dictionary is written as one indented JSON object, replacing the previous
        /// file.
        /// </summary>
        private void SaveSettings()
        {
            SaveJsonFile(SettingsFilePath, settings);
        }
    }
}
