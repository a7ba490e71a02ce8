/*
 * Keeps saved game values in an in-memory dictionary of char, bool, int, float and string entries,
 * and loads them lazily on the first Set, Get, ContainsKey or Add. It writes them back through
 * PlayerPrefs, a file under the persistent data path and a cloud-save file. Entries are serialized
 * as four-line records (key, type name, value, blank line), optionally encrypted with the password
 * by the injected cryptor, and keys can be replaced by hashes from the injected hasher. The
 * isLoaded, isLoading and isDirty flags set the order: reads and writes trigger Load first, Save
 * writes only after a change, and no save runs during a load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules.Core;
using System.Linq;
using Tutorial;
using UnityEngine;

namespace Alvario.Modules.SaveLoad {
    using Debug = UnityEngine.Debug;

    public class SaveLoadModule : ISaveLoadModule
    {
        /// <summary>
        /// Raised at the end of a completed Save with the full file path, including when encryption
        /// is off and no file is written.
        /// </summary>
        public delegate void SaveLoadModuleEvent(string filename);
        public event SaveLoadModuleEvent Saved;

        /// <summary>
        /// When false, every diagnostic Debug call in this class is skipped.
        /// </summary>
        private static bool log = false;
        /// <summary>
        /// Passed to the hasher each time a caller-supplied key is turned into its stored form;
        /// changing it makes previously stored keys unreachable by their plain names.
        /// </summary>
        private const string hashAlgorithm = "SHA256";

        internal class SaveLoadException : Exception
		{
			public SaveLoadException(string message) : base(message) { }
		}

		/// <summary>
		/// Entries are keyed by the plain key, or by its hash when key hashing is on; values are
		/// boxed instances of the supported types.
		/// </summary>
		protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

		/// <summary>
		/// Only these exact types pass CheckType, and only their ToString names, such as
		/// System.Int32, are accepted when parsing saved text, so a stored long or double is
		/// rejected.
		/// </summary>
		private readonly List<Type> supportedTypes = new List<Type> { typeof(char), typeof(bool), typeof(int), typeof(float), typeof(string) };

		private string password;
		private string fileName;

		private IAdvancedEncryptionModule cryptor;
		private IChecksumCheckerModule hasher;

		private int noiseSize;

		/// <summary>
		/// isLoaded marks that storage has been read; isLoading is set while a load runs and keeps
		/// Add from starting a nested Load; needsToClearAfterLoad records a Clear made before the
		/// first load, so Load must discard stored data.
		/// </summary>
		private bool isDirty, isLoaded, isLoading, needsToClearAfterLoad;

		public bool UsesEncryption { get { return cryptor != null; } }
		public bool UsesKeyHashing { get { return hasher != null; } }

		/// <summary>
		/// Target of the encrypted save file and the path passed to Saved; when PlayerPrefs holds
		/// no saved data, Load moves this file's contents into PlayerPrefs and deletes it.
		/// </summary>
		protected string path { get { return Application.persistentDataPath + "/" + fileName; } }
        /// <summary>
        /// Holds plain record text; when present at load it takes precedence over PlayerPrefs and
        /// is deleted after reading, so it is consumed once.
        /// </summary>
        protected string gpsp_file { get { return Application.persistentDataPath + "/gpspclouddata.txt"; } }
		public bool IsDirty { get { return isDirty; } }
		protected bool IsLoading { get { return isLoading; } }

		/// <summary>
		/// Only stores the file name and password; nothing is read until the first access triggers
		/// Load.
		/// </summary>
		public SaveLoadModule(string fileName, string password = "helloWorld")
		{
			this.fileName = fileName;
			this.password = password;
		}

		public void Clear()
		{
			// Before the first load, the flag makes the later Load start empty instead of reading
			// stored data back over the cleared dictionary.
			if(!isLoaded) { needsToClearAfterLoad = true; }

			values.Clear();
		}

		public void UseEncryption(IAdvancedEncryptionModule cryptor)
		{
			this.cryptor = cryptor;
		}

		public void UseKeyHashing(IChecksumCheckerModule hasher)
		{
			this.hasher = hasher;
		}

		public void Set<T>(string key, T value)
		{
			// Loads first so this write is not wiped by a later lazy load, which clears the
			// dictionary before filling it.
			if (!isLoaded && !isLoading) { Load("SaveLoadModule.Set"); }


            if (log) { Debug.Log($"[SaveLoadModule.Set({key}) : {value.ToString()}]"); }
			CheckType<T>();

			// With hashing on, the dictionary and PlayerPrefs receive only the hasher's output for
			// the key, never the plain key.
			if (UsesKeyHashing) { key = hasher.CreateHashFromString(key, hashAlgorithm); }

			// Remove followed by Add acts as an overwrite; Dictionary.Add alone throws on a
			// duplicate key.
			if (values.ContainsKey(key)) values.Remove(key);

			values.Add(key, value);
            // The value is also mirrored into PlayerPrefs as text under the same, possibly hashed,
            // key.
            PlayerPrefs.SetString(key, value.ToString());
			isDirty = true;
		}

		/// <summary>
		/// Inserts a key already in stored form, which is why keys parsed by Load are not hashed
		/// again; while Load runs, isLoading keeps this from starting a nested load.
		/// </summary>
		private void Add<T>(string hash, T value)
		{
			if (!isLoaded && !isLoading) { Load("SaveLoadModule.Add"); }

			CheckType<T>();

			if (values.ContainsKey(hash)) values.Remove(hash);
			values.Add(hash, value);
			isDirty = true;
		}

		public bool ContainsKey(string key)
		{
			if (!isLoaded && !isLoading) { Load("SaveLoadModule.Get"); }

			if (UsesKeyHashing) { key = hasher.CreateHashFromString(key, hashAlgorithm); }

			return values.ContainsKey(key);
		}

		/// <summary>
		/// A missing key returns default(T), such as 0 for int or null for string; a value stored
		/// as another type throws, so Get&lt;float&gt; on a stored int fails because a boxed int is
		/// not a float.
		/// </summary>
		public T Get<T>(string key)
		{
			if (!isLoaded && !isLoading) { Load("SaveLoadModule.Get"); }

			CheckType<T>();

			if (UsesKeyHashing) { key = hasher.CreateHashFromString(key, hashAlgorithm); }

			if (!values.ContainsKey(key))
			{
                return default(T);
			}

			object val = values[key];
			if (val is T) { return (T)val; }
			else { throw new SaveLoadException($"Value with key = '{key}' is not of type '{typeof(T)}'!"); }
		}

		/// <summary>
		/// A missing key gets the fallback stored and returned; isDirty stays unchanged, so the
		/// fallback reaches storage only with a later save triggered by another change.
		/// </summary>
		public T Get<T>(string key, T fallback)
		{
            if(!isLoaded && !isLoading) { Load($"SaveLoadModule.GetWithFallback({key})"); }

            if (!isLoaded) { Load($"SaveLoadModule.GetWithFallback(Loading Progress"); }

            CheckType<T>();
			if (UsesKeyHashing) { key = hasher.CreateHashFromString(key, hashAlgorithm); }

			if (!values.ContainsKey(key))
			{
                values.Add(key, fallback);
				return fallback;
			}

			object val = values[key];
			if (val is T) { return (T)val; }
			else { throw new SaveLoadException($"Value with key = '{key}' is not of type '{typeof(T)}'!"); }
		}

		/// <summary>
		/// Skips saving while the tutorial controller reports itself active; otherwise behaves like
		/// Save().
		/// </summary>
		public virtual void Save(string trigger)
		{
            if (Tutorial.Controller.Instance.IsActive) { return; }

			if (log) { Debug.Log($"triggered save from {trigger}"); }

			Save();
		}

		public virtual void Save()
		{
			// An unchanged dictionary has nothing to write, and saving mid-load would write a
			// half-filled dictionary.
			if (!isDirty || isLoading) return;

			// The timestamp is set through SaveHandler.Module before the records are built.
			SaveHandler.Module.Set("LastSave", DateTime.UtcNow.ToString());

			StringBuilder build = new StringBuilder();
			// Each entry becomes four lines: key, type name, value text and a blank line. For
			// example, key coins holding 5 gives "coins\nSystem.Int32\n5\n\n", with the platform's
			// line ending.
			foreach (KeyValuePair<string, object> pair in values)
			{
				build.AppendLine(pair.Key);
				build.AppendLine(pair.Value.GetType().ToString());
				// Line breaks are stripped from the value so a record cannot spill past its fixed
				// line positions.
				build.AppendLine(pair.Value.ToString().Replace("\n", string.Empty).Replace("\r", string.Empty));
				build.AppendLine();
			}

            // Encrypted saves go to PlayerPrefs, to the file at path and to the cloud controller;
            // the unencrypted branch writes PlayerPrefs only.
            if (UsesEncryption)
			{
				PlayerPrefs.SetString("SavedGameData", cryptor.EncryptString(build.ToString(), password, false));
                File.WriteAllText(path, cryptor.EncryptString(build.ToString(), password, false));
                GooglePlayCloudSaveController.Instance.SaveToCloud();
                if (log) { Debug.Log("Saved an encrypted string to playerprefs!"); }
			}
			else
			{
				PlayerPrefs.SetString("SavedGameData", build.ToString());
				if (log) { Debug.Log("Saved an decrypted string to playerprefs!"); }
			}

			PlayerPrefs.Save();
			isDirty = false;

			if (Saved != null) { Saved.Invoke(path); }
		}

        /// <summary>
        /// Writes unencrypted records to the cloud-save file regardless of isDirty or isLoading,
        /// leaving isDirty unchanged; the next Load reads that file in place of PlayerPrefs.
        /// </summary>
        public virtual void SaveAsCloudData()
        {

            SaveHandler.Module.Set("LastSave", DateTime.UtcNow.ToString());

            StringBuilder build = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                build.AppendLine(pair.Key);
                build.AppendLine(pair.Value.GetType().ToString());
                build.AppendLine(pair.Value.ToString().Replace("\n", string.Empty).Replace("\r", string.Empty));
                build.AppendLine();
            }

            // Save
            if(File.Exists(gpsp_file)) { File.Delete(gpsp_file); }
            File.WriteAllText(gpsp_file, build.ToString());
                if (log) { Debug.Log("Saved an decrypted googleplaycloudsave file!"); }
        }

        /// <summary>
        /// Serializes the same records, encrypts them with the password and returns their UTF-8
        /// bytes; a cryptor must have been set through UseEncryption.
        /// </summary>
        public virtual byte[] GetSaveGame()
        {
            StringBuilder build = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                build.AppendLine(pair.Key);
                build.AppendLine(pair.Value.GetType().ToString());
                build.AppendLine(pair.Value.ToString().Replace("\n", string.Empty).Replace("\r", string.Empty));
                build.AppendLine();
            }

            string toSave = cryptor.EncryptString(build.ToString(), password, false);


            return Encoding.UTF8.GetBytes(toSave);
        }

        /// <summary>
        /// Returns the unencrypted record text, the same format Save builds before encryption.
        /// </summary>
        public virtual string GetSaveGameAsString()
        {
            StringBuilder build = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                build.AppendLine(pair.Key);
                build.AppendLine(pair.Value.GetType().ToString());
                build.AppendLine(pair.Value.ToString().Replace("\n", string.Empty).Replace("\r", string.Empty));
                build.AppendLine();
            }

            return build.ToString();
        }

        /// <summary>
        /// Reads storage only when neither loaded nor loading. The sources are checked in this
        /// order: a pending Clear, then the cloud-save file, then PlayerPrefs, then the file at
        /// path. A corrupted plain save resets both flags, so a later call retries.
        /// </summary>
        public virtual void Load(string from)
        {

            if (!isLoaded && !isLoading)
            {
                if(log) { Debug.Log("Start normal Load from " + from + "!"); }
                isLoading = true;
                // Anything placed in the dictionary before the first load is discarded here.
                values.Clear();


                // A Clear issued before loading wins: the module becomes loaded and empty without
                // touching storage.
                if (needsToClearAfterLoad)
                {
                    isLoaded = true;
                    isDirty = false;
                    isLoading = false;
                    return;
                }

                string[] lines;
                // Cloud lines are used as plain text with no decryption or line-count check.
                if (File.Exists(gpsp_file))
                {
                    lines = File.ReadAllLines(gpsp_file);
                    if(log) { Debug.Log("Loaded googleplaycloudsave by path " + gpsp_file); }
                    File.Delete(gpsp_file);
                }
                else
                {
                    // With no save in PlayerPrefs, a file at path is migrated into PlayerPrefs and
                    // deleted, then parsed through the branches below.
                    if (!(PlayerPrefs.HasKey("SavedGameData")))
                    {
                        
                        if (File.Exists(path))
                        {

                            if (log) { Debug.Log("[SaveLoadModule : Load file data to player prefs!]"); }
                            PlayerPrefs.SetString("SavedGameData", File.ReadAllText(path));
                            PlayerPrefs.Save();
                            File.Delete(path);
                        }
                        else
                        {
                            // With no saved data anywhere, the module starts empty and every
                            // PlayerPrefs key is deleted, including values mirrored by Set.
                            isLoaded = true;
                            isDirty = false;
                            isLoading = false;
                            PlayerPrefs.DeleteAll();
                            PlayerPrefs.Save();

                            if (log) { Debug.LogWarning("Unable to find save string at 'SavedGameData'!"); }
                            return;
                        }
                    }

                    if (UsesEncryption)
                    {
                        if(log) { Debug.Log("Read and decrypt saved string!"); }
                        string encryptedData = PlayerPrefs.GetString("SavedGameData");
                        string decryptedData = cryptor.DecryptString(encryptedData, password, false);
                        // Removing \r lets text written with \r\n line endings split into the same
                        // records as \n text.
                        decryptedData = decryptedData.Replace("\r", string.Empty);
                        lines = decryptedData.Split('\n');
                        if (log) { Debug.Log("Loaded encrypted data by playerprefs..."); }
                    }
                    else
                    {
                        string dataAsString = PlayerPrefs.GetString("SavedGameData").Replace("\r", string.Empty);
                        lines = dataAsString.Split('\n');
                        if (log) { Debug.Log("Loaded decrypted data by playerprefs"); }
                        // Valid text has four lines per record plus one empty string after the
                        // final newline, so one record splits into 5 pieces and 5 % 4 == 1; any
                        // other count is treated as corrupt.
                        if (lines.Length % 4 != 1)
                        {

                            isLoaded = false;
                            isLoading = false;
                            throw new SaveLoadException("Corrupted save data!\n" + string.Join("\n", lines));
                        }
                    }
                }

                var supportedTypeNames = supportedTypes.Select(t => t.ToString()).ToArray();
                for (int i = 0; i < lines.Length; i += 4)
                {
                    if (i + 3 >= lines.Length) { break; }

                    string key = lines[i + 0], typeStr = lines[i + 1], valueStr = lines[i + 2];
                    // An unsupported type name skips that record instead of failing the load.
                    if (!supportedTypeNames.Contains(typeStr))
                    {
                        if(log) { Debug.LogError($"Unsupported type '{typeStr}' in line {i+1}"); }
                        continue;
                    }

                    Type type = FindType(typeStr);
                    if (type == null && log) { Debug.LogError($"Unable to find type for '{key}'!"); }
                    // Each supported type is rebuilt from its text with the matching Parse and
                    // stored through Add, with the key kept exactly as read.
                    switch (Type.GetTypeCode(type))
                    {
                        case TypeCode.Boolean: this.Add(key, bool.Parse(valueStr)); break;
                        case TypeCode.Char: this.Add(key, char.Parse(valueStr)); break;
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64: this.Add(key, int.Parse(valueStr)); break;
                        case TypeCode.Single: this.Add(key, float.Parse(valueStr)); break;
                        case TypeCode.Double: this.Add(key, double.Parse(valueStr)); break;
                        case TypeCode.String: this.Add(key, valueStr); break;
                        default: if(log) { Debug.Log($"Unexpected TypeCode {Type.GetTypeCode(type)} for key = {key}"); } break;
                    }
                }

                isLoaded = true;
                isDirty = false;
                isLoading = false;

                // Counts loads that read storage; it runs after the flags are final and is not
                // reached on the early returns for a pending Clear or missing data.
                SaveHandler.Module.Set("Started", SaveHandler.Module.Get("Started", 0) + 1);
            }
		}

        /// <summary>
        /// Replaces all values with records decrypted from the given text, whatever the loaded
        /// state or a pending Clear; it needs a cryptor and skips the line-count check that Load
        /// applies.
        /// </summary>
        public virtual void LoadFromData(string str)
        {
            if (log) { Debug.Log("Start load from clouddata!"); }
            isLoading = true;
            values.Clear();

            string decryptedData = cryptor.DecryptString(str, password, false);
            decryptedData = decryptedData.Replace("\r", string.Empty);
            string[] lines = decryptedData.Split('\n');
            

            var supportedTypeNames = supportedTypes.Select(t => t.ToString()).ToArray();
            for (int i = 0; i < lines.Length; i += 4)
            {
                if (i + 3 >= lines.Length) { break; }

                string key = lines[i + 0], typeStr = lines[i + 1], valueStr = lines[i + 2];
                if (!supportedTypeNames.Contains(typeStr))
                {
                    if (log) { Debug.LogError($"Unsupported type '{typeStr}' in line {i + 1}"); }
                    continue;
                }

                Type type = FindType(typeStr);
                if (type == null && log) { Debug.LogError($"Unable to find type for '{key}'!"); }
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: this.Add(key, bool.Parse(valueStr)); break;
                    case TypeCode.Char: this.Add(key, char.Parse(valueStr)); break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64: this.Add(key, int.Parse(valueStr)); break;
                    case TypeCode.Single: this.Add(key, float.Parse(valueStr)); break;
                    case TypeCode.Double: this.Add(key, double.Parse(valueStr)); break;
                    case TypeCode.String: this.Add(key, valueStr); break;
                    default: if (log) { Debug.Log($"Unexpected TypeCode {Type.GetTypeCode(type)} for key = {key}"); } break;
                }
            }

            isLoaded = true;
            isDirty = false;
            isLoading = false;
        }

        /// <summary>
        /// Treats the bytes as unencrypted UTF-8 record text and otherwise parses like the string
        /// overload, replacing all values.
        /// </summary>
        public virtual void LoadFromData(byte[] data)
        {
            string s = Encoding.UTF8.GetString(data);
            if(log) { Debug.Log($"[data({s})]"); }

            if (log) { Debug.Log("Start load from data!"); }
            isLoading = true;
            values.Clear();

            string decryptedData = s;
            decryptedData = decryptedData.Replace("\r", string.Empty);
            string[] lines = decryptedData.Split('\n');
            

            var supportedTypeNames = supportedTypes.Select(t => t.ToString()).ToArray();
            for (int i = 0; i < lines.Length; i += 4)
            {
                if (i + 3 >= lines.Length) { break; }

                string key = lines[i + 0], typeStr = lines[i + 1], valueStr = lines[i + 2];
                if (!supportedTypeNames.Contains(typeStr))
                {
                    if (log) { Debug.LogError($"Unsupported type '{typeStr}' in line {i + 1}"); }
                    continue;
                }

                Type type = FindType(typeStr);
                if (type == null && log) { Debug.LogError($"Unable to find type for '{key}'!"); }
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: this.Add(key, bool.Parse(valueStr)); break;
                    case TypeCode.Char: this.Add(key, char.Parse(valueStr)); break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64: this.Add(key, int.Parse(valueStr)); break;
                    case TypeCode.Single: this.Add(key, float.Parse(valueStr)); break;
                    case TypeCode.Double: this.Add(key, double.Parse(valueStr)); break;
                    case TypeCode.String: this.Add(key, valueStr); break;
                    default: if (log) { Debug.Log($"Unexpected TypeCode {Type.GetTypeCode(type)} for key = {key}"); } break;
                }
            }

            isLoaded = true;
            isDirty = false;
            isLoading = false;
        }

        /// <summary>
        /// Rejects exact types outside supportedTypes, so Set&lt;long&gt; or Get&lt;double&gt;
        /// throws SaveLoadException before any lookup.
        /// </summary>
        private void CheckType<T>()
		{
			if(!IsSupportedType<T>())
			{
				throw new SaveLoadException("Type is not supported! " + typeof(T));
			}
		}

		private bool IsSupportedType<T>()
		{
			return supportedTypes.Contains(typeof(T));
		}

		/// <summary>
		/// Maps a saved type name back to its Type by comparing ToString names; returns null when
		/// none match.
		/// </summary>
		private Type FindType(string type)
		{
			foreach(var t in supportedTypes)	{ if(t.ToString().Equals(type)) { return t; } }

			return null;
		}

        public void OnRegister()
        {
            if (log) { Debug.Log("[SaveLoadModule: Registered!]"); }
        }

        public void OnGameInitialized()
        {
            //noop
        }

        public void Dispose() { }
	}
}
