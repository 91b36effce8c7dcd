/*
 * Data holder for a game controller: identifiers, keywords, and button, axis and default
 * input-name mappings.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllerProfile
{
	public string ID;
	public string HumanReadableName;
	public string[] Keywords = new string[]{};
	public Dictionary<KeyCode,string> ButtonMappings;
	public Dictionary<string,string> AxisMappings;
	public Dictionary<string,string> DefaultMapping;
}
