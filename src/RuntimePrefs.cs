using System;
using System.Collections.Generic;

public static class RuntimePrefs
{
	#region Fields

	private static Dictionary<string, object> prefs;

	#endregion
	#region Methods

	public static void Set(string key, object value, bool autoReplace = true)
	{
		if (prefs == null)
			prefs = new Dictionary<string, object>();

		if (prefs.ContainsKey(key))
		{
			if (autoReplace)
				prefs.Remove(key);
			else
				throw new RuntimePrefException("Key already exists! " + key);
		}

		prefs.Add(key, value);
	}

	public static T Get<T>(string key, T fallbackValue)
	{
		//just initialize before someone use an "Set" first
		if (prefs == null)
			prefs = new Dictionary<string, object>();

		object pref = null;
		if (prefs.TryGetValue(key, out pref))
		{
			//return the value casted to T, only if the stored type matches to the requested one
			if (pref is T)
				return (T)pref;

			//otherwise throw a exception
			throw new RuntimePrefException("Value of '" + key + "' doesn't match the required Type '" + typeof(T) + "'!");
		}

		//we never had this value before, so lets create it and return the given fallback value
		prefs.Add(key, fallbackValue);
		return fallbackValue;
	}
	#endregion

	private class RuntimePrefException : Exception
	{
		public RuntimePrefException(string message)
			: base(message)
		{

		}
	}
}
