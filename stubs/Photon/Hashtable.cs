// Stand-in for ExitGames.Client.Photon.Hashtable, the table Photon carries properties and event data in:
// a Dictionary<object, object> whose indexer answers null for a missing key and whose enumeration yields
// DictionaryEntry items, as the game's code reads it.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}

		public new IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this) yield return new DictionaryEntry(pair.Key, pair.Value);
		}

		/// <summary>Sets each entry of the given table; a null value removes its key (how Photon merges properties).</summary>
		internal void Merge(Hashtable changes)
		{
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)changes)
			{
				if (pair.Value == null) Remove(pair.Key);
				else base[pair.Key] = pair.Value;
			}
		}

		internal string KeyList()
		{
			return string.Join(", ", Keys);
		}
	}
}
