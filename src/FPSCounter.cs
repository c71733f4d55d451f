using UnityEngine;

/// <summary>
/// Counts frames per second: fpsCurrent is the rate over the last full second of real time.
/// </summary>
public class FPSCounter : MonoBehaviour
{
	[System.NonSerialized] public int fpsCurrent;
	int mFrames;
	float mSecondStart;

	static FPSCounter mInstance;

	// The one in the scene, made on first use if there is none.
	public static FPSCounter Instance()
	{
		if (mInstance == null)
		{
			mInstance = FindObjectOfType<FPSCounter>();
			if (mInstance == null)
			{
				mInstance = new GameObject("FPSCounter").AddComponent<FPSCounter>();
			}
		}
		return mInstance;
	}

	public void StartFPSMeasurement()
	{
		fpsCurrent = 0;
		mFrames = 0;
		mSecondStart = Time.realtimeSinceStartup;
	}

	void Update()
	{
		mFrames++;
		float elapsed = Time.realtimeSinceStartup - mSecondStart;
		if (elapsed >= 1f)
		{
			fpsCurrent = Mathf.RoundToInt(mFrames / elapsed);
			mFrames = 0;
			mSecondStart = Time.realtimeSinceStartup;
		}
	}
}
