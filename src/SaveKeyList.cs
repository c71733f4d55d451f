/*
 * Converts a save dictionary to entries of key, type tag and invariant-culture value text, and
 * back. FromDictionary tags int and long values and tags everything else "string". ToDictionary
 * parses the tags back.
 */
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Save keys as the save file holds them: key, type tag ("int", "long" or "string") and value text.
/// </summary>
public class SaveKeyList : List<SaveKeyList.Entry>
{
	public struct Entry
	{
		public string key;
		public string type;
		public string value;
	}

	public static SaveKeyList FromDictionary(Dictionary<string, object> data)
	{
		SaveKeyList list = new SaveKeyList();
		foreach (KeyValuePair<string, object> pair in data) {
			// Any other value type is tagged "string". A float of 1.5, for example, comes back
			// from ToDictionary as the text "1.5".
			string type = pair.Value is int ? "int" : pair.Value is long ? "long" : "string";
			list.Add(new Entry { key = pair.Key, type = type, value = System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture) });
		}
		return list;
	}

	public Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (Entry e in this) {
			int i;
			long l;
			// An entry with an unknown tag, or with int or long text that fails to parse, is left
			// out. A later entry with the same key overwrites an earlier one.
			if (e.type == "int" && int.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
				data[e.key] = i;
			} else if (e.type == "long" && long.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) {
				data[e.key] = l;
			} else if (e.type == "string") {
				data[e.key] = e.value;
			}
		}
		return data;
	}
}
