using UnityEngine;

/// <summary>
/// Turns the sun over a round, from GameState.mMinSunAngle to mMaxSunAngle about z in the
/// world's sunset time, and decides each frame whether the ship is in sunlight.
/// The angle is the sun's angle from the zenith toward the horizon ahead of the ship (+x): the
/// ship races toward the sunset.
/// </summary>
public class SunPivot : MonoBehaviour
{
	// Seconds of sunset time that a glance and a pain pickup add, and a speed boost takes back.
	const float GLANCE_SECONDS = 3f;
	const float PAIN_SECONDS = 5f;
	const float BOOST_SECONDS = -5f;

	public Vector3 mHorizonRootObjOffset;

	Player mPlayer;
	float mSunsetTime;
	float mSunTime;
	float mAngle;
	bool mRunning;

	LightOverride mOverride;
	float mOverrideStart;
	Color mSkyColorBase;

	public void Init()
	{
		SetSunTime(0f);
	}

	public void SetPlayer(Player player)
	{
		mPlayer = player;
	}

	public void ResetRound(WorldDefinition worldDef)
	{
		mRunning = false;
		mSunsetTime = worldDef.sunsetTime;
		SetSunTime(0f);
		EndColorOverride();
	}

	public void BeginRound()
	{
		mRunning = true;
	}

	public void EndRound()
	{
		mRunning = false;
	}

	// A world with no sunset time never sets.
	public bool SunIsSet()
	{
		return mSunsetTime > 0f && mSunTime >= mSunsetTime;
	}

	public void GlancedBuilding()
	{
		AddSunsetSeconds(GLANCE_SECONDS);
	}

	public void HitPainPowerup()
	{
		AddSunsetSeconds(PAIN_SECONDS);
	}

	public void GotSpeedBoost()
	{
		AddSunsetSeconds(BOOST_SECONDS);
	}

	/// <summary>
	/// Blends the sky colour (RenderSettings.fogColor) by mBlendWeight toward the override's colour
	/// over mBlendInTime, holds it mDuration seconds and blends back over mBlendOutTime. A new
	/// override replaces the running one.
	/// </summary>
	public void AddColorOverride(LightOverride lightOverride)
	{
		if (mOverride == null)
		{
			mSkyColorBase = RenderSettings.fogColor;
		}
		mOverride = lightOverride;
		mOverrideStart = Time.time;
	}

	void AddSunsetSeconds(float seconds)
	{
		if (mSunsetTime > 0f && !SunIsSet())
		{
			SetSunTime(mSunTime + seconds);
		}
	}

	void SetSunTime(float time)
	{
		GameState gs = GameState.Instance();
		mSunTime = Mathf.Clamp(time, 0f, mSunsetTime);
		mAngle = mSunsetTime > 0f ? Mathf.Lerp(gs.mMinSunAngle, gs.mMaxSunAngle, mSunTime / mSunsetTime) : gs.mMinSunAngle;
		transform.rotation = Quaternion.Euler(0f, 0f, mAngle);
	}

	void EndColorOverride()
	{
		if (mOverride != null)
		{
			RenderSettings.fogColor = mSkyColorBase;
			mOverride = null;
		}
	}

	void Update()
	{
		UpdateColorOverride();

		if (!mRunning || !mPlayer)
		{
			return;
		}

		if (!SunIsSet())
		{
			SetSunTime(mSunTime + Time.deltaTime);
		}

		MusicGenerator music = mPlayer.MusicGenerator();
		if (music)
		{
			music.NotifySunAngle(mAngle);
		}

		float rad = mAngle * Mathf.Deg2Rad;
		mPlayer.mRayToSun = new Ray(mPlayer.transform.position, new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0f));
		bool shadowed = Physics.Raycast(mPlayer.mRayToSun, Mathf.Infinity, 1 << GameState.LAYER_BUILDINGS);
		mPlayer.CurrentLightLevel = (SunIsSet() || shadowed) ? 0f : 1f;
	}

	void UpdateColorOverride()
	{
		if (mOverride == null)
		{
			return;
		}

		float t = Time.time - mOverrideStart;
		if (t >= mOverride.mBlendInTime + mOverride.mDuration + mOverride.mBlendOutTime)
		{
			EndColorOverride();
		}
		else if (mOverride.mOverrideSkyColor)
		{
			float weight = RaceTheSunHUD.Envelope(t, mOverride.mBlendInTime, mOverride.mDuration, mOverride.mBlendOutTime);
			RenderSettings.fogColor = Color.Lerp(mSkyColorBase, mOverride.mSkyColor.ToColor(), weight * mOverride.mBlendWeight);
		}
	}
}
