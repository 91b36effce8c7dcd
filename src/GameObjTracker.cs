/*
 * Logs every active GameObject in the loaded scenes, grouped by name and counted, with the most
 * common names first after a total line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Debug helper for the self-playing test: logs the live GameObjects, counted by name.
/// </summary>
public class GameObjTracker : MonoBehaviour
{
	public static void DumpObjects()
	{
		GameObject[] allObjects = Object.FindObjectsOfType<GameObject>();
		Dictionary<string, int> counts = new Dictionary<string, int>();
		foreach (GameObject obj in allObjects)
		{
			int count;
			// TryGetValue leaves count at 0 for a name not yet seen, so the first object with that
			// name stores 1.
			counts.TryGetValue(obj.name, out count);
			counts[obj.name] = count + 1;
		}

		List<KeyValuePair<string, int>> sorted = new List<KeyValuePair<string, int>>(counts);
		// Sorts by count, highest first; names with equal counts come out in no set order.
		sorted.Sort((a, b) => b.Value.CompareTo(a.Value));

		StringBuilder sb = new StringBuilder();
		sb.Append("Live GameObjects: " + allObjects.Length);
		foreach (KeyValuePair<string, int> entry in sorted)
		{
			sb.Append("\n" + entry.Value + " x " + entry.Key);
		}
		Debug.Log(sb.ToString());
	}
}
