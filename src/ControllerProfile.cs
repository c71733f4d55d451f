/*
 * Plain data record for one gamepad: detection keywords, an ID, a display name and three lookup
 * tables.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllerProfile {
	public string[] Keywords = new string[0];
	public string ID;
	public string HumanReadableName;

	public Dictionary<KeyCode, string> ButtonMappings;
	public Dictionary<string, string> AxisMappings;
	public Dictionary<string, string> DefaultMapping;

}
