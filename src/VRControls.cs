/// <summary>
/// VR steering. No VR steering device is set up in this build, so steering never comes from here.
/// </summary>
public static class VRControls
{
	public static int controlMode = 0;

	public static void LoadControlMode()
	{
		controlMode = SaveGame.GetInt("vr_control_mode", 0);
	}

	public static bool GetVRSteering(out float steer)
	{
		steer = 0f;
		return false;
	}
}
