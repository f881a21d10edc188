using System.Collections.Generic;

namespace UnityEngine
{
	internal static class DictionaryExtensions
	{
		/// <summary>Adds every entry of another dictionary; a key already present throws.</summary>
		public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> entries)
		{
			foreach (var entry in entries)
				dictionary.Add(entry.Key, entry.Value);
		}
	}
}
