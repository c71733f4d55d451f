/*
 * Holds a fixed table of four gamepad profiles and answers lookups against it. A connected
 * joystick's name is matched to a profile by counting keyword hits, after which the profile's ID
 * or default action bindings can be read, and GetUIImageForProfile turns a bound key or axis name
 * into that profile's image name wrapped in color tags. Profiles can also be fetched by ID, and
 * the ID and display-name arrays share one order with None prepended, so a single selection index
 * works for both. RestrictToGenericJoystickButtons stands apart and forbids per-joystick key codes
 * in cInput.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ControllerProfiles {

	/// <summary>
	/// Returned when there is no joystick or no matching profile, placed first in both choice
	/// arrays, and never warned about in GetUIImageForProfile.
	/// </summary>
	public const string None = "None";

	/// <summary>
	/// Order matters here, because keyword ties go to the earlier profile and the ID and name
	/// arrays follow this order. The default bindings use KeyCode names found in ButtonMappings and
	/// axis strings found in AxisMappings, so GetUIImageForProfile can translate them into image
	/// names.
	/// </summary>
	static readonly List<ControllerProfile> Profiles = new List<ControllerProfile>() {
		new ControllerProfile() {
			// Both axes of a stick map to the same image name, so a horizontal binding and a
			// vertical binding on that stick produce the same result.
			HumanReadableName = "XBOX 360 (Wired)",
			ID = "360wired",
			Keywords = new string[]{ "xbox", "360" },
			ButtonMappings = new Dictionary<KeyCode, string>() {
				{ KeyCode.JoystickButton16, "360_a" },
				{ KeyCode.JoystickButton17, "360_b" },
				{ KeyCode.JoystickButton18, "360_x" },
				{ KeyCode.JoystickButton19, "360_y" },
				{ KeyCode.JoystickButton13, "360_lb" },
				{ KeyCode.JoystickButton14, "360_rb" },
				{ KeyCode.JoystickButton10, "360_Back" },
				{ KeyCode.JoystickButton9, "360_Alt_Start" },
				{ KeyCode.JoystickButton11, "360_stick_l" },
				{ KeyCode.JoystickButton12, "360_stick_r" },
				{ KeyCode.JoystickButton5, "360_dpad_u" },
				{ KeyCode.JoystickButton6, "360_dpad_d" },
				{ KeyCode.JoystickButton7, "360_dpad_l" },
				{ KeyCode.JoystickButton8, "360_dpad_r" },
				{ KeyCode.JoystickButton15, "360_bigbutton" }
			},
			AxisMappings = new Dictionary<string, string>() {
				{ "Joy Axis 2-", "360_stick_l-" },
				{ "Joy Axis 2+", "360_stick_l+" },
				{ "Joy Axis 1-", "360_stick_l-" },
				{ "Joy Axis 1+", "360_stick_l+" },
				{ "Joy Axis 4-", "360_stick_r-" },
				{ "Joy Axis 4+", "360_stick_r+" },
				{ "Joy Axis 3-", "360_stick_r-" },
				{ "Joy Axis 3+", "360_stick_r+" },
				{ "Joy Axis 5-", "360_lt" },
				{ "Joy Axis 6-", "360_rt" },
			},
			DefaultMapping = new Dictionary<string, string>() {
				{ "Left", "Joy Axis 1-" },
				{ "Right", "Joy Axis 1+" },
				{ "Up", "Joy Axis 2-" },
				{ "Down", "Joy Axis 2+" },
				{ "MenuAction", "JoystickButton16" },
				{ "MenuBack", "JoystickButton17" },
				{ "Action", "JoystickButton16" },
				{ "Pause", "JoystickButton9" },
				{ "CameraToggle", "JoystickButton18" },
				{ "VRCamReset", "JoystickButton19" },
				{ "Screenshot", "JoystickButton10" },
				{ "MenuPageLeft", "JoystickButton13" },
				{ "MenuPageRight", "JoystickButton14" },
			}
		},
		new ControllerProfile() {
			HumanReadableName = "XBOX 360 (Wireless)",
			ID = "360wireless",
			Keywords = new string[]{ "360", "Microsoft Wireless 360 Controller" },
			ButtonMappings = new Dictionary<KeyCode, string>() {
				{ KeyCode.JoystickButton16, "360_a" },
				{ KeyCode.JoystickButton17, "360_b" },
				{ KeyCode.JoystickButton18, "360_x" },
				{ KeyCode.JoystickButton19, "360_y" },
				{ KeyCode.JoystickButton13, "360_lb" },
				{ KeyCode.JoystickButton14, "360_rb" },
				{ KeyCode.JoystickButton10, "360_Back" },
				{ KeyCode.JoystickButton9, "360_Alt_Start" },
				{ KeyCode.JoystickButton11, "360_stick_l" },
				{ KeyCode.JoystickButton12, "360_stick_r" },
				{ KeyCode.JoystickButton5, "360_dpad_u" },
				{ KeyCode.JoystickButton6, "360_dpad_d" },
				{ KeyCode.JoystickButton7, "360_dpad_l" },
				{ KeyCode.JoystickButton8, "360_dpad_r" },
				{ KeyCode.JoystickButton15, "360_bigbutton" }
			},
			AxisMappings = new Dictionary<string, string>() {
				{ "Joy Axis 2-", "360_stick_l-" },
				{ "Joy Axis 2+", "360_stick_l+" },
				{ "Joy Axis 1-", "360_stick_l-" },
				{ "Joy Axis 1+", "360_stick_l+" },
				{ "Joy Axis 4-", "360_stick_r-" },
				{ "Joy Axis 4+", "360_stick_r+" },
				{ "Joy Axis 3-", "360_stick_r-" },
				{ "Joy Axis 3+", "360_stick_r+" },
				{ "Joy Axis 5-", "360_lt" },
				{ "Joy Axis 6-", "360_rt" },
			},
			DefaultMapping = new Dictionary<string, string>() {
				{ "Left", "Joy Axis 1-" },
				{ "Right", "Joy Axis 1+" },
				{ "Up", "Joy Axis 2-" },
				{ "Down", "Joy Axis 2+" },
				{ "MenuAction", "JoystickButton16" },
				{ "MenuBack", "JoystickButton17" },
				{ "Action", "JoystickButton16" },
				{ "Pause", "JoystickButton9" },
				{ "CameraToggle", "JoystickButton18" },
				{ "VRCamReset", "JoystickButton19" },
				{ "Screenshot", "JoystickButton10" },
				{ "MenuPageLeft", "JoystickButton13" },
				{ "MenuPageRight", "JoystickButton14" },
			}
		},
		new ControllerProfile() {
			HumanReadableName = "Dualshock 3",
			ID = "ds3",
			Keywords = new string[]{ "dualshock 3", "Sony PLAYSTATION(R)3 Controller" },
			ButtonMappings = new Dictionary<KeyCode, string>() {
				{ KeyCode.JoystickButton15, "ps_square" },
				{ KeyCode.JoystickButton14, "ps_cross" },
				{ KeyCode.JoystickButton13, "ps_circle" },
				{ KeyCode.JoystickButton12, "ps_triangle" },
				{ KeyCode.JoystickButton10, "ds3_l1" },
				{ KeyCode.JoystickButton11, "ds3_r1" },
				{ KeyCode.JoystickButton8, "ds3_l2" },
				{ KeyCode.JoystickButton9, "ds3_r2" },
				{ KeyCode.JoystickButton0, "ds3_select" },
				{ KeyCode.JoystickButton3, "ds3_start" },
				{ KeyCode.JoystickButton1, "ps_stick_l" },
				{ KeyCode.JoystickButton2, "ps_stick_r" },
				{ KeyCode.JoystickButton16, "ds3_psbutton" },
				{ KeyCode.JoystickButton7, "ps_dpad_l" },
				{ KeyCode.JoystickButton5, "ps_dpad_r" },
				{ KeyCode.JoystickButton4, "ps_dpad_u" },
				{ KeyCode.JoystickButton6, "ps_dpad_d" }
			},
			AxisMappings = new Dictionary<string, string>() {
				{ "Joy Axis 1-", "ps_stick_l-" },
				{ "Joy Axis 1+", "ps_stick_l+" },
				{ "Joy Axis 2-", "ps_stick_l-" },
				{ "Joy Axis 2+", "ps_stick_l+" },
				{ "Joy Axis 3-", "ps_stick_r-" },
				{ "Joy Axis 3+", "ps_stick_r+" },
				{ "Joy Axis 4-", "ps_stick_r-" },
				{ "Joy Axis 4+", "ps_stick_r+" },
			},
			DefaultMapping = new Dictionary<string, string>() {
				{ "Left", "Joy Axis 1-" },
				{ "Right", "Joy Axis 1+" },
				{ "Up", "Joy Axis 2-" },
				{ "Down", "Joy Axis 2+" },
				{ "MenuAction", "JoystickButton14" },
				{ "MenuBack", "JoystickButton13" },
				{ "Action", "JoystickButton14" },
				{ "Pause", "JoystickButton3" },
				{ "CameraToggle", "JoystickButton15" },
				{ "VRCamReset", "JoystickButton12" },
				{ "Screenshot", "JoystickButton0" },
				{ "MenuPageLeft", "JoystickButton10" },
				{ "MenuPageRight", "JoystickButton11" },
			}
		},
		new ControllerProfile() {
			HumanReadableName = "Dualshock 4",
			ID = "ds4",
			Keywords = new string[]{ "dualshock 4", "Sony Computer Entertainment Wireless Controller" },
			ButtonMappings = new Dictionary<KeyCode, string>() {
				{ KeyCode.JoystickButton0, "ps_square" },
				{ KeyCode.JoystickButton1, "ps_cross" },
				{ KeyCode.JoystickButton2, "ps_circle" },
				{ KeyCode.JoystickButton3, "ps_triangle" },
				{ KeyCode.JoystickButton4, "ds4_l1" },
				{ KeyCode.JoystickButton5, "ds4_r1" },
				{ KeyCode.JoystickButton6, "ds4_l2" },
				{ KeyCode.JoystickButton7, "ds4_r2" },
				{ KeyCode.JoystickButton8, "ds4_share" },
				{ KeyCode.JoystickButton9, "ds4_options" },
				{ KeyCode.JoystickButton10, "ps_stick_l" },
				{ KeyCode.JoystickButton11, "ps_stick_r" },
				{ KeyCode.JoystickButton12, "ds4_psbutton" },
				{ KeyCode.JoystickButton13, "ds4_touchbutton" },
			},
			AxisMappings = new Dictionary<string, string>() {
				{ "Joy Axis 1-", "ps_stick_l-" },
				{ "Joy Axis 1+", "ps_stick_l+" },
				{ "Joy Axis 2-", "ps_stick_l-" },
				{ "Joy Axis 2+", "ps_stick_l+" },
				{ "Joy Axis 3-", "ps_stick_r-" },
				{ "Joy Axis 3+", "ps_stick_r+" },
				{ "Joy Axis 6-", "ps_stick_r-" },
				{ "Joy Axis 6+", "ps_stick_r+" },
				{ "Joy Axis 8+", "ps_dpad_u" },
				{ "Joy Axis 8-", "ps_dpad_d" },
				{ "Joy Axis 7-", "ps_dpad_l" },
				{ "Joy Axis 7+", "ps_dpad_r" },
			},
			DefaultMapping = new Dictionary<string, string>() {
				{ "Left", "Joy Axis 1-" },
				{ "Right", "Joy Axis 1+" },
				{ "Up", "Joy Axis 2-" },
				{ "Down", "Joy Axis 2+" },
				{ "MenuAction", "JoystickButton1" },
				{ "MenuBack", "JoystickButton2" },
				{ "Action", "JoystickButton1" },
				{ "Pause", "JoystickButton9" },
				{ "CameraToggle", "JoystickButton0" },
				{ "VRCamReset", "JoystickButton3" },
				{ "Screenshot", "JoystickButton8" },
				{ "MenuPageLeft", "JoystickButton4" },
				{ "MenuPageRight", "JoystickButton5" },
			}
		},
	};

	/// <summary>
	/// Takes the last entry Input reports, so when several joysticks are listed the final one is
	/// used; an empty list yields None.
	/// </summary>
	public static string GetPlayerJoystickName() {
		string retVal = None;
		string[] joyNames = Input.GetJoystickNames ();
		if (joyNames.Length > 0) {
			retVal = joyNames [joyNames.Length-1];
		}
		return retVal;
	}

	/// <summary>
	/// Walks every KeyCode and forbids in cInput those that name a specific joystick, leaving only
	/// the generic JoystickButtonN codes that the profile tables use.
	/// </summary>
	public static void RestrictToGenericJoystickButtons() {
		KeyCode[] allKeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
		foreach (KeyCode keyCode in allKeyCodes) {
			string keyName = keyCode.ToString();
			if (keyName.Contains("Joystick")) {
				// "Joystick" is eight characters long, so index 8 is the character right after it:
				// 'B' in "JoystickButton5" keeps the key, while '1' in "Joystick1Button5" forbids
				// it.
				if (keyName[8] != 'B') {
					cInput.ForbidKey(keyCode);
				}
			}
		}
	}

	/// <summary>
	/// A failed match becomes None, so callers get a string rather than null.
	/// </summary>
	public static string GetProfileIDForJoystick(string joystickName) {
		ControllerProfile profile = GetProfileForJoystick(joystickName);
		if (profile != null)
			return profile.ID;
		return None;
	}

	/// <summary>
	/// Linear search by exact, case-sensitive ID; an unknown ID, including None, returns null.
	/// </summary>
	public static ControllerProfile GetProfileByID(string profileID) {
		foreach(ControllerProfile cp in Profiles) {
			if(cp.ID == profileID)
				return cp;
		}
		return null;
	}

	/// <summary>
	/// Scores each profile by how many of its keywords appear in the name, ignoring case, and keeps
	/// the highest score. The strict comparison means a tie keeps the earlier profile and zero hits
	/// returns null. Example: "Microsoft Wireless 360 Controller" scores 1 for the wired profile
	/// ("360") and 2 for the wireless one, so wireless wins; a name containing only "360" ties at 1
	/// and gives the wired profile.
	/// </summary>
	public static ControllerProfile GetProfileForJoystick(string joystickName) {
		ControllerProfile retVal = null;
		int matchCount = 0;
		// joystickName must not be null; each keyword is also lowered before comparison.
		joystickName = joystickName.ToLower ();
		foreach (ControllerProfile profile in Profiles) {
			int matchesForProfile = 0;
			for (int i = 0; i < profile.Keywords.Length; i++) {
				if(joystickName.Contains(profile.Keywords[i].ToLower()))
				   matchesForProfile++;
			}
			if (matchesForProfile > matchCount) {
				matchCount = matchesForProfile;
				retVal = profile;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Returns the profile's own dictionary rather than a copy, so edits made by a caller change
	/// the shared table; profile must not be null.
	/// </summary>
	public static Dictionary<string, string> GetDefaultMappingForProfile(ControllerProfile profile) {
		return profile.DefaultMapping;
	}

	/// <summary>
	/// input is a binding string: either a KeyCode name or an axis string such as "Joy Axis 1-".
	/// KeyCode names are looked up in ButtonMappings and anything else in AxisMappings; an unmapped
	/// input passes through unchanged. A null profile returns the raw input with no color tags.
	/// Example: "JoystickButton16" on the wired 360 profile gives "[c][FFFFFF]360_a[-][/c]".
	/// </summary>
	public static string GetUIImageForProfile(ControllerProfile profile, string input, bool warnIfMissing = true) {
		string retVal = input;
		if (profile == null)
			return retVal;
		// Enum.IsDefined matches names case-sensitively, so axis strings take the else branches.
		// "None" is itself a KeyCode name, which is why the warning below also checks input !=
		// None.
		if (Enum.IsDefined (typeof(KeyCode), input)) {
			KeyCode keycode = (KeyCode)Enum.Parse(typeof(KeyCode), input);
			if(profile.ButtonMappings.ContainsKey(keycode)) {
				retVal = profile.ButtonMappings[keycode];
			}
			else if(warnIfMissing && input != None) {
				Debug.LogWarning("Profile for " + profile.HumanReadableName + " does not contain a mapping for keycode " + keycode.ToString());
			}
		}
		else if(profile.AxisMappings.ContainsKey(input)) {
			retVal = profile.AxisMappings[input];
		}
		else if(warnIfMissing && input != None){
			Debug.LogWarning("Profile for " + profile.HumanReadableName + " does not contain a mapping for axis " + input);
		}
		return "[c][FFFFFF]" + retVal + "[-][/c]";
	}

	public static string[] GetAllProfileIDs() {
		// The length is the profile count plus one because slot 0 holds None; entry i lines up
		// with entry i of GetAllProfileHumanReadableNames.
		string[] ids = new string[Profiles.Count+1];
		ids [0] = None;
		int i = 1;
		foreach(ControllerProfile profile in Profiles) {
			ids[i] = profile.ID;
			i++;
		}
		return ids;
	}

	/// <summary>
	/// Same layout as GetAllProfileIDs, so an index chosen from these names selects the matching
	/// ID.
	/// </summary>
	public static string[] GetAllProfileHumanReadableNames() {
		string[] names = new string[Profiles.Count+1];
		names [0] = None;
		int i = 1;
		foreach(ControllerProfile profile in Profiles) {
			names[i] = profile.HumanReadableName;
			i++;
		}
		return names;
	}

}
