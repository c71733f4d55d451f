// Stand-in for NGUI (the UI plug-in): the label, UI camera and sound volume state the scripts use.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UICamera : MonoBehaviour
{
	// True while a UI text input holds the keyboard focus.
	public static bool inputHasFocus;
}

public static class NGUITools
{
	public static float soundVolume = 1f;
}
