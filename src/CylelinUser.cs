/// <summary>
/// The player's account with the game's maker; the DRM-free build has no account service, so it holds nothing.
/// </summary>
public class CylelinUser
{
	static CylelinUser mInstance;

	public static CylelinUser Instance()
	{
		if (mInstance == null) {
			mInstance = new CylelinUser();
		}
		return mInstance;
	}
}
