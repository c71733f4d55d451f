/*
 * Flies the player's ship through one round and keeps its score, its pickups and its death and
 * camera sequences. Each frame, Update reads input, updates the power meter and scores the
 * distance flown, then runs DoPhysics. DoPhysics lerps the speed cap, calls
 * UpdatePlayerDesiredVelocity for steering, adds gravity and a hover rebound, moves the
 * CharacterController, and rolls the ship and camera. InitGameMode must run once before
 * StartRound, and StartRound must supply roundStats before anything reads the round counters.
 * Building contacts in OnControllerColliderHit become glances, shield saves or deaths; the round
 * ends through Die, NotifySunWentDown or ForceGameOver, which all reach EndRoundCommon. The
 * shield, warp and portal flags freeze Update and DoPhysics while scripted camera sequences move
 * the ship, and coroutines that must be cancelled are started by string name so StopCoroutine can
 * find them.
 */
using UnityEngine;
using System.Collections;
using RTS;
using System;
using System.IO;
using System.Collections.Generic;
using Parse;

public class Player : MonoBehaviour
{
	public float maxSpeedDefault;
	public float strafeAccel;
	public float maxStrafeSpeed;
	public float strafeBrakeAccel;
	public float strafeBrakeFriction;
	public float accel;
	public float desiredFloatHeight;
	private bool isInAir;
	public float absoluteMaxSpeed;
	/// <summary>
	/// Live forward speed cap. DoPhysics moves it linearly toward maxSpeedTarget each frame, so
	/// boosts and power-meter changes ramp in rather than jump.
	/// </summary>
	private float maxSpeed;
	/// <summary>
	/// The value maxSpeed is moving toward. It is normally the base speed times the current power
	/// meter level's speed scale, and it is set by NotifyTouchedPowerup while a boost runs.
	/// </summary>
	private float maxSpeedTarget;
	public float mPointsPerDistance;
	public float mInputAccelPerSec;
	public float mInputBlendOutFactor;

    private bool inShieldCoroutine = false;
    private bool inWarpCoroutine = false;

	public Transform mShipPivot;
	public MeshRenderer mShipMesh;
	public Transform mCameraPivot;

	public MeshRenderer[] mBoosterTrailPlanes = new MeshRenderer[2];
	public MeshRenderer[] mBoosterJets = new MeshRenderer[2];
 
	public MeshRenderer mMeterMesh;
	public MeshRenderer mGlowMesh;

	public GameObject mTurnJets;
	public float mTurningJetsMod = 1.25f;

	[NonSerialized]
	public Material shipGlowMaterial = null;

	public AudioClip mMeterSound = null;
    public AudioClip Sound_UseShield = null;
	public AudioClip mTriLevelupSound = null;

    public AudioClip mPowerupGrabSound1 = null;
    public AudioClip mPowerupGrabSound2 = null;
    /// <summary>
    /// Toggles between 0 and 1 on each pickup, so the two grab sounds alternate.
    /// </summary>
    private int mPowerupGrabSoundIdx;

	public AudioSource engineAudioSource = null;

	public Color meterBlinkColor;

	private TrailTwist trailTwister;
	public MeshRenderer twistShaderMesh;
	private Material twistMaterial;
	/// <summary>
	/// Smoothed twist value fed to the trail and the twist shader. Each UpdateTrailTwist call keeps
	/// half of the old value, so it settles over a few frames.
	/// </summary>
	private float currentTwistValue;

	private Transform myT;
	private Transform mCamera;
	private Vector3 mCameraVelocity;

	public Transform mCameraRoot;
	public Transform mGroundMesh;
	public TextMesh mDistanceHUD;
	
	public ParticleSystem mParticlePrefab;
	public GameObject mMagnetFXPrefab;
	
	public float switchBackAccelIncrease = 1f;

	[NonSerialized] public NGUIScreen_GameHud hudObj = null;

	public Vector3 mHorizonOffset = Vector3.zero;
	public GameObject mGroundBlurPrefab;
	private GameObject mGroundBlurObj;
	private GameObject mDeathCamPivot;
	private Material groundBlurMat;

	private GameObject airBlurObj = null;

	public GameObject[] wingTipFX_Default = new GameObject[2];
	public GameObject[] wingTipFX_Water = new GameObject[2];
	private GameObject[] wingTipFX = new GameObject[2];
	public GameObject wingTipFX_WaterPrefab;

	/// <summary>
	/// Last state pushed to each wingtip effect, so UpdateWingtipFX calls SetActive only when the
	/// state changes.
	/// </summary>
	private bool[] wingTipStates = new bool[2];

	//Jump powerup
	public float mPowerupJumpImpulse = 100;
	public Vector3 mDesiredVelocity = Vector3.zero;

	/// <summary>
	/// Power level from 0 to 1 that follows mCurrentLightLevel. It jumps up at once but drains down
	/// at a rate set by ShadowPowerDepleteTime. At 0.01 or below, SolarEnergyDepleted reports true.
	/// </summary>
	private float mCurrentPowerLevelScale = 1.0f;
	/// <summary>
	/// Light reaching the ship, from 0 to 1, written through CurrentLightLevel. UpdatePowerMeter
	/// forces it to 1 while a boost runs.
	/// </summary>
	private float mCurrentLightLevel = 1.0f;

	/// <summary>
	/// One row of the power meter: the meter's display scale and the factor applied to the base max
	/// speed while this level is current.
	/// </summary>
	[Serializable]
	public class PowerMeterLevel
	{
		public float mMeterScale;
		public float mSpeedScale;
	}
	
	private PlayerDefinition playerDef;
	
	public float reboundForce = 50;
	public float reboundDamping = 0.5f;
	/// <summary>
	/// How far the capsule's half-height grows when the ship scale is applied. StartRound moves the
	/// controller up by this amount so the larger capsule does not start sunk into the floor.
	/// </summary>
	private float scaleHeightOffset = 0.0f;
	

	/// <summary>
	/// Ordered from lowest to highest power. The last index is full power, and
	/// mCurrentPowerMeterLevel indexes into this array.
	/// </summary>
	public PowerMeterLevel[] mPowerMeterLevels;

	/// <summary>
	/// Build-up of building contacts. Each hit adds 0.1 and it drains by one per second. Once it is
	/// above 0.2, a hit is checked as a crash even when it is not head-on.
	/// </summary>
	private float stuckFactor = 0.0f;
	private int mCurrentPowerMeterLevel;
	/// <summary>
	/// Seconds spent continuously below 0.99 light. It is reset as soon as light returns to full.
	/// </summary>
	private float mReducedPowerTime = 0.0f;
	private float mTimeInShadow = 0.0f;

	private string deathMethodStr = string.Empty;

	public GameObject mWarpPortalPrefab;

	public float mPowerupBoostTime;
	public float mPowerupBoostMaxSpeedScale;
	public float mPowerupBoostAccelScale;
	/// <summary>
	/// Seconds left on a speed boost. While it is above zero, DoPhysics leaves maxSpeedTarget at
	/// the boosted value, and the forward acceleration is scaled.
	/// </summary>
	private float mPowerupBoostTimeLeft;

	public GameObject SkyMessageTemplate;
	public GameObject SkyMessageTemplate_Intro;

	public ParticleSystem mDeathFXTemplate;
	public GameObject spawnedDeathFX;
	public ParticleSystem mDeathEmberFXTemplate;

	public bool bNoDeath;
	public StoryMessages StoryMsgs;

	private Vector3 mCameraStartPos;
	private Quaternion mCameraStartRot;

	/// <summary>
	/// Progress of the current barrel roll from 0 to past 1. It advances at 2 per second, so a roll
	/// takes half a second.
	/// </summary>
	private float barrelRollPct;
	private bool doingBarrelRoll;
	/// <summary>
	/// Either +1 or -1. It is the opposite sign of the steering input that triggered the roll.
	/// </summary>
	private float barrelRollDirection;
	/// <summary>
	/// Ship roll from the previous physics frame. The difference from it gives the roll speed that
	/// drives the trail twist.
	/// </summary>
	private float lastFrameRoll;

	public float mCameraDefaultFOV;
	public float mCameraDefaultAspect;

	[NonSerialized]
	public CurrentRoundStats roundStats;

	[NonSerialized]
	public MusicGenerator mMusicGenerator;

	public AudioClip Sound_ScrapeBuilding;
	public AudioClip Sound_Crashed;
	public AudioClip Sound_Jumped;

	private AudioSource mCoinAudioSource;
	private CharacterController character;

	/// <summary>
	/// Offset subtracted from the camera's target roll in DoPhysics. StartRound resets it to zero.
	/// </summary>
	private float mGyroWheel;
	/// <summary>
	/// Steering input for this frame, from -1 to 1, scaled up when turning jets are active. It
	/// drives both the sideways acceleration and the ship's bank angle.
	/// </summary>
	private float mTurnAccel;

	public Projector leftProjector;
	private Material leftDecalMat;
	public Projector rightProjector;
	private Material rightDecalMat;
	public Texture defaultTexture;

	/// <summary>
	/// Both this and Stats read the game state singleton on every call, so they always reflect the
	/// current profile rather than a cached copy.
	/// </summary>
	public PlayerStats StatsLogic()
	{
		return GameState.Instance().mStatsLogic;
	}

	public PlayerCurrentStats Stats()
	{
		return GameState.Instance().mStats;
	}

	public double Distance()
	{
		return this.roundStats.distance;
	}

	public long Score()
	{
		return this.roundStats.score;
	}

	public int TriComboCount()
	{
		return this.roundStats.triComboCount;
	}

	public int Multiplier()
	{
		return this.roundStats.multiplier;
	}

	public int CurrentRegionTrisCollected()
	{
		return this.roundStats.trisCollectedThisRegion;
	}

	public int LastRoundCoinsCollected()
	{
		return this.roundStats.trisCollected;
	}

	public int LastRoundMaxMultiplier()
	{
		return this.roundStats.currentRoundMaxMultiplier;
	}

	public int ExtraPoints()
	{
		return this.roundStats.extraPoints;
	}

	public MusicGenerator MusicGenerator()
	{
		return this.mMusicGenerator;
	}

	public int Stage()
	{
		return GameState.Instance().SpawnManager().CurrentStage();
	}

	/// <summary>
	/// Stage speed from the player definition alone, ignoring the live cap. For example, a base of
	/// 100, stage 2 and an increase of 0.1 per region give 100 × 1.2 = 120, then capped at
	/// absoluteMaxSpeed.
	/// </summary>
	public float CurrentStageSpeed()
	{
		return Mathf.Min(this.absoluteMaxSpeed, this.playerDef.maxSpeed * (1.0f + this.Stage() * this.playerDef.speedIncreasePerRegion));
	}

	/// <summary>
	/// Same formula as CurrentStageSpeed, but built on the live maxSpeed. Boosts and power-meter
	/// drops therefore show up here while they ramp.
	/// </summary>
	public float CurrentMaxSpeed()
	{
		return Mathf.Min(this.absoluteMaxSpeed, this.maxSpeed * (1.0f + this.Stage() * this.playerDef.speedIncreasePerRegion));
	}

	/// <summary>
	/// Ceiling used to normalize ground blur strength. It is the stage speed times the boost scale,
	/// so the blur reaches full alpha only at boosted speed.
	/// </summary>
	public float CurrentMaxSpeed_Boosted()
	{
		return this.CurrentStageSpeed() * this.mPowerupBoostMaxSpeedScale;
	}

	/// <summary>
	/// Called when the spawner moves to a new stage. It always tells the music the previous stage
	/// ended, but scores a cleared region only when the stage is past the round's start stage or
	/// the player is coming back from a portal world.
	/// </summary>
	public void AdvanceToStage(int stage)
	{
		int startStage = 0;
		if (GameState.Instance().overrideParms != null)
		{
			startStage = GameState.Instance().overrideParms.startStageIndex;
		}

		// The game variable "region" is 1-based: stage 0 is stored as region 1.
		GameState.Instance().SetGameVar("region", (float)(stage + 1));

		// The first stage of a round is excluded, so reaching the starting stage does not count as
		// clearing a region.
		if (stage > startStage || GameState.Instance().returningFromPortalWorld)
		{
			// The perfect bonus needs the HUD and no collision flagged for this region in the
			// persistent stats.
			if (this.hudObj != null && !this.Stats().bCollidedThisRegion)
			{
				this.PerfectRegionBonus();
			}

			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.RegionsCleared, 1);

			//Region stats only count for the region just cleared
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.CoinsCollected_Region, -this.roundStats.trisCollectedThisRegion);
			// Each per-region stat is passed the negated tally this region added to it, which
			// brings it back to what it was before this region started.
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.SpeedBoostsCollected_Region, -this.roundStats.currentRegionSpeedBoostsCollected);
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Score_Region, -(int)this.roundStats.currentRegionScore);
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.BarrelRolls_Region, -this.roundStats.barrelRollsThisRegion);

			if (this.roundStats.trisCollectedThisRegion == 0)
			{
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Regions_NoTris, 1);
			}

			if (!this.roundStats.bCurrentRegionTurnedRight)
			{
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.RegionsCleared_TurnLeft, 1);
			}

			if (!this.roundStats.bCurrentRegionTurnedLeft)
			{
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.RegionsCleared_TurnRight, 1);
			}

			if (GameState.Instance().IsApocalypseMode())
			{
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.RegionsCleared_Apocalypse, 1);
			}

			// The per-region round counters are zeroed only after the stats above have read them.
			this.roundStats.trisCollectedThisRegion = 0;
			this.roundStats.barrelRollsThisRegion = 0;
			this.roundStats.currentRegionScore = 0;
			this.roundStats.currentRegionSpeedBoostsCollected = 0;
			this.roundStats.bCurrentRegionTurnedLeft = false;
			this.roundStats.bCurrentRegionTurnedRight = false;

			Platform.StoreStats();

			StartCoroutine(EndStageMessage());
			GameEventStateManager.Instance().ExecuteEvent("RegionCleared", this.scriptComponent, -1, false);
		}

		// With stage 0 this passes -1 to the music generator.
		this.mMusicGenerator.EndStage(stage - 1);
	}

	/// <summary>
	/// Grants 1000 base points through GiveExtraPoints, so the multiplier applies. It then shows a
	/// 3-second, priority-0 message.
	/// </summary>
	private void PerfectRegionBonus()
	{
		int bonusPoints = 1000;
		this.GiveExtraPoints(bonusPoints);
		this.SetPlayerMessage("PERFECT REGION!", 3.0f, 0, false);
	}

	private IEnumerator EndStageMessage()
	{
		yield return new WaitForSeconds(1.0f);
		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// No sky message is shown for stage 0. For stage 2 the text is "Region3", and it stays visible
	/// half a second past the stage start.
	/// </summary>
	public void BeginStageMessage(float timeToStageStart)
	{
		if (this.Stage() > 0)
		{
			this.AddSkyMessage("Region" + (this.Stage() + 1), timeToStageStart + 0.5f, 0.5f, 1.0f, null, null);
		}
	}

	public float MaxSpeedDefault()
	{
		return this.playerDef.maxSpeed;
	}

	public double LastFrameDist()
	{
		return this.roundStats.lastFrameDistance;
	}

	/// <summary>
	/// A null message always clears. A non-null message is dropped while jump pickups are held and
	/// the on-screen jump button is showing, and otherwise replaces the current one only if its
	/// priority is at least as high. A time of zero or less keeps the message until it is cleared.
	/// </summary>
	public void SetPlayerMessage(string sMessage, float nForTime = -1.0f, int nPriority = 0, bool doBlink = false)
	{
		// Keeps the message area free while the jump button is on screen.
		if (sMessage != null && this.NumJumpPowerups > 0 && NGUIManager.Instance().gameHUD.ShowJumpButton())
		{
			return;
		}

		if (nPriority >= this.nPlayerMessagePriority || sMessage == null)
		{
			// Bumping the index marks every older message coroutine as stale, so their timers will
			// not clear this newer message.
			this.mPlayerMsgIndex++;
			StartCoroutine(SetPlayerMessageForTime(sMessage, nForTime, this.mPlayerMsgIndex, doBlink));
			// Priority stays at this level until a timed message expires (reset to -1) or another
			// call replaces it.
			this.nPlayerMessagePriority = nPriority;
		}
	}

	/// <summary>
	/// Writes the text at once. For timed messages it waits and then clears everything, but only if
	/// msgIndex is still the latest. An untimed null clear hides the message box only when a
	/// message was showing.
	/// </summary>
	private IEnumerator SetPlayerMessageForTime(string sMessage, float nForTime, int msgIndex, bool doBlink)
	{
		if (this.hudObj == null)
		{
			Debug.LogError("SetPlayerMessageForTime called with no hud!");
			yield break;
		}

		this.hudObj.messageLabel.text = sMessage;
		if (sMessage != null)
		{
			NGUIManager.ActivateCodeEvent("Hud_Message_Activate");
		}

		// Stopping by name works because the blink coroutine is always started by its string name.
		// Any blink from the previous message ends before the new text shows.
		StopCoroutine("DoBlinkPlayerMessage");
		if (doBlink)
		{
			StartCoroutine("DoBlinkPlayerMessage");
		}

		// An untimed message skips the wait, so it stays until a later call replaces or clears it.
		if (nForTime > 0.0f)
		{
			yield return new WaitForSeconds(nForTime);

			//Only clear the message if no newer message replaced it meanwhile
			if (this.mPlayerMsgIndex == msgIndex)
			{
				this.hudObj.messageLabel.text = string.Empty;
				this.sPlayerMessage = null;
				this.nPlayerMessagePriority = -1;
				this.DeactivateHudMessage();
			}
		}
		else if (sMessage == null && this.sPlayerMessage != null)
		{
			this.DeactivateHudMessage();
		}

		// Runs after the timer too. A timed message that was cleared above is therefore written
		// back into sPlayerMessage here, while the label stays empty.
		this.sPlayerMessage = sMessage;
	}

	/// <summary>
	/// When the message object is not active in the hierarchy, it is switched off directly.
	/// Otherwise the deactivate UI event is fired so its hide transition plays.
	/// </summary>
	private void DeactivateHudMessage()
	{
		if (!this.hudObj.hudMsgObj.activeInHierarchy)
		{
			this.hudObj.hudMsgObj.gameObject.SetActive(false);
		}
		else
		{
			NGUIManager.ActivateCodeEvent("Hud_Message_Deactivate");
		}
	}

	/// <summary>
	/// Captures the label text once, then alternates it with an empty label every half second until
	/// the coroutine is stopped by name.
	/// </summary>
	private IEnumerator DoBlinkPlayerMessage()
	{
		string msg = this.hudObj.messageLabel.text;
		while (true)
		{
			this.hudObj.messageLabel.text = msg;
			yield return new WaitForSeconds(0.5f);

			this.hudObj.messageLabel.text = string.Empty;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Spawns a world-space text mesh in the sky, ahead of the ship, that fades in from the fog
	/// color. The object is registered for round cleanup and destroyed once the ship flies past it.
	/// It returns null when there is no template.
	/// </summary>
	public GameObject AddSkyMessage(string sMessage, float nVisibilityDuration, float rotation = 0.0f, float visibilityPct = 1.0f, Vector3? overridePosition = null, GameObject overridePrefab = null)
	{
		GameObject template = overridePrefab != null ? overridePrefab : this.SkyMessageTemplate;
		if (template != null)
		{
			//Place the message where the player will be once it should be read
			float speed = this.mDesiredVelocity.x;
			// Places the text where the ship will be when the message should be read. At 300
			// units/s forward with a 7-second duration, that is 2100 units ahead.
			float aheadDistance = speed * nVisibilityDuration;
			// Messages lasting more than 4 seconds are lifted 100 units per extra second. For 7
			// seconds that adds 300, so the text sits at height 500.
			float extraHeight = Mathf.Max(0.0f, (nVisibilityDuration - 4.0f) * 100.0f);

			Vector3 messagePos = new Vector3(transform.position.x + aheadDistance, 200.0f + extraHeight, transform.position.z);
			if (overridePosition.HasValue)
			{
				messagePos = overridePosition.Value;
			}

			GameObject messageObj = Instantiate(template, messagePos, template.transform.rotation) as GameObject;
			// The rotation swings the message around the ship's position about the vertical axis,
			// so a nonzero angle moves it off the flight line as well as turning it.
			messageObj.transform.RotateAround(transform.position, Vector3.up, rotation);

			TextMesh textMesh = messageObj.GetComponent<TextMesh>();
			MeshRenderer textRenderer = messageObj.GetComponent<MeshRenderer>();
			textMesh.text = sMessage;

			// The text starts at 80% of the fog color so it appears to emerge from the fog.
			// visibilityPct controls how far toward the material color it ends, where 0.5 means
			// halfway.
			Color fogStartColor = RenderSettings.fogColor * 0.8f;
			Color32 targetColor = Color.Lerp(fogStartColor, textRenderer.sharedMaterial.color, visibilityPct);
			StartCoroutine(LerpTextObjectColor(textRenderer, fogStartColor, targetColor, 1.0f));

			// Registered for round cleanup as well as the pass check, so a message still ahead at
			// game over is removed with the round.
			GameState.Instance().spawnManager.AddRoundCleanupObj(messageObj);
			StartCoroutine(CleanupObjectWhenPlayerPasses(messageObj));

			return messageObj;
		}

		return null;
	}

	/// <summary>
	/// Linear color fade over the given time. Setting renderer.material gives this text its own
	/// material instance, so other messages using the same template are unaffected.
	/// </summary>
	private IEnumerator LerpTextObjectColor(MeshRenderer renderer, Color startColor, Color targetColor, float time)
	{
		float tTotal = time;
		while (time > 0.0f)
		{
			time -= Time.deltaTime;
			// The fraction can slightly pass 1 on the last frame, because time may end below zero.
			float pct = (tTotal - time) / tTotal;

			if (renderer == null)
			{
				yield break;
			}

			renderer.material.color = Color.Lerp(startColor, targetColor, pct);
			yield return null;
		}
	}

	private IEnumerator CleanupObjectWhenPlayerPasses(GameObject obj)
	{
		// Checks once per second rather than every frame. The loop ends when the ship's x passes
		// the object or the game reaches the game-over state.
		while (this.transform.position.x < obj.transform.position.x && GameState.Instance().mCurrentState != CurrentGameState.GS_GameOver)
		{
			yield return new WaitForSeconds(1.0f);
		}

		if (obj != null)
		{
			Destroy(obj);
		}
	}

	/// <summary>
	/// -1 selects the default decal. Any other value is read as an item ID, and the result is null
	/// when no unlock exists for that ID.
	/// </summary>
	private Texture GetTextureFromInt(int decalIndex)
	{
		if (decalIndex == -1)
		{
			return this.defaultTexture;
		}

		ItemUnlock item = this.StatsLogic().GetItemUnlock((ItemID)decalIndex);
		if (item == null)
		{
			return null;
		}

		return item.mItemTexture;
	}

	/// <summary>
	/// Clamps to 0.05–5, then doubles for the mesh. A scale of 1 gives a mesh scale of 2. Only the
	/// visual mesh changes here, and InitGameMode scales the controller capsule separately.
	/// </summary>
	public void SetupPlayerScale(float scale)
	{
		scale = Mathf.Clamp(scale, 0.05f, 5.0f);
		Transform shipMesh = transform.Find("ShipPivot/playership");
		shipMesh.localScale = new Vector3(scale, scale, scale) * 2.0f;
	}

	/// <summary>
	/// Places the camera's follow target under the player. The camera itself is moved there later
	/// by DoCameraSlideToPlayer or by being parented to this root.
	/// </summary>
	public Transform InitializeCameraRoot(Vector3 localPosition, Quaternion localRotation)
	{
		Transform cameraRoot = transform.Find("PlayerCameraPivot/PlayerCameraRoot");
		cameraRoot.localPosition = localPosition;
		cameraRoot.localRotation = localRotation;
		return cameraRoot;
	}

	/// <summary>
	/// Wraps an angle into -180 to 180. For example, 270 becomes -90 and -200 becomes 160. Euler
	/// angles read back from Unity are 0–360, so roll comparisons need this first.
	/// </summary>
	public static float clamp180(float angle)
	{
		while (angle > 180.0f)
		{
			angle -= 360.0f;
		}

		while (angle < -180.0f)
		{
			angle += 360.0f;
		}

		return angle;
	}

	/// <summary>
	/// Hides only the ship's mesh pivot, not the collider or this object. The shadow is toggled
	/// only after its component has been set up.
	/// </summary>
	public void SetVisible(bool visible)
	{
		this.mShipPivot.gameObject.SetActive(visible);

		PlaneShadow shadow = GetComponent<PlaneShadow>();
		if (shadow != null && shadow.IsSetup)
		{
			shadow.SetEnabled(visible);
		}
	}

	/// <summary>
	/// Multiplies the current time scale and clamps the result, so repeated calls compound. For
	/// example, 1.5 × 1.5 = 2.25 is clamped to 2.
	/// </summary>
	public void UpdateTimeFactor(float scalar)
	{
		float newTimeScale = MathHelper.Clamp(scalar * Time.timeScale, 0.25f, 2.0f);
		Time.timeScale = newTimeScale;
        this.SetPlayerMessage("Time Scale: " + Time.timeScale, 1.0f, 10);
	}
	
	public string shipName;
	
	/// <summary>
	/// Stored in the round stats, so it fails before StartRound has assigned roundStats.
	/// </summary>
	public int NumJumpPowerups
	{
		get
		{
			return this.roundStats.numJumpPowerups;
		}
		
		set
		{
			this.roundStats.numJumpPowerups = value;
		}
	}

	public int NumShieldPowerups
	{
		get
		{
			return this.roundStats.numShieldPowerups;
		}
		
		set
		{
			this.roundStats.numShieldPowerups = value;
		}
	}

	public MeshRenderer mJumpPowerupMesh;
	public MeshRenderer mShieldPowerupMesh;

	public GameObject mShieldPortalPrefab;

    /// <summary>
    /// Written from outside this class. UpdatePowerMeter turns it into the power level, and
    /// DoPhysics and Update test it against zero for the stuck and sunset checks.
    /// </summary>
    public float CurrentLightLevel
    {
       get
       {
            return this.mCurrentLightLevel;
       }

        set
        {
            this.mCurrentLightLevel = value;
        }
    }

	/// <summary>
	/// The highest unlocked tier wins. The upgraded ability gives 3 whatever else is set, and with
	/// nothing unlocked the HUD shows a maximum of 0.
	/// </summary>
	public int MaxJumps()
	{
        PlayerStats pStats = StatsLogic();
        PlayerCurrentStats curStats = Stats();

        int retJumpsMax = 0;

        if (pStats.IsItemUnlocked(curStats, ItemID.Pickup_Jump))
        {
            retJumpsMax = 1;
        }
		if (pStats.IsAbilityActive(curStats, ItemID.Ability_JumpMaster))
		{
            retJumpsMax = 2;
		}
        if (pStats.IsAbilityActive(curStats, ItemID.Ability_JumpMaster2))
        {
            retJumpsMax = 3;
        }

	
		return retJumpsMax;
	}

	/// <summary>
	/// Same tiering as MaxJumps, for shields: 0, then 1 when unlocked, then 2, then 3 for the
	/// upgraded ability.
	/// </summary>
	public int MaxShields()
	{
        PlayerStats pStats = StatsLogic();
        PlayerCurrentStats curStats = Stats();

        int retShieldMax = 0;

        if (pStats.IsItemUnlocked(curStats, ItemID.Pickup_Shield))
        {
            retShieldMax = 1;
        }

        if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster))
        {
            retShieldMax = 2;
        }

        if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster2))
        {
            retShieldMax = 3;
        }

		return retShieldMax;
	}

	private void UpdateHUD_Jumps()
	{
		int cur = this.roundStats.numJumpPowerups;
		int max = MaxJumps();
		// Slot 0 of the HUD pickup counters is jumps and slot 1 is shields.
		this.hudObj.UpdatePickupCount(0, cur, max);

        // Ensure alert visibility is correct
        this.hudObj.OnUpdateJumpVisibility();
	}
	
	private void UpdateHUD_Shields()
	{
		int max = MaxShields();
		this.hudObj.UpdatePickupCount(1, this.roundStats.numShieldPowerups, max);
	}
	
	/// <summary>
	/// Restores the default field of view and detaches the shared camera root from the ship. It
	/// also drops the death camera pivot and any unsaved death screenshot. StartRound calls it, so
	/// these are reset at every round start.
	/// </summary>
	public void CleanupRound()
	{
		Camera.main.fieldOfView = mCameraDefaultFOV;
		
		//Detach camera from our ship
		if(mCameraRoot != null)
		{
			// The camera root may still be parented to the ship or a death pivot. Unparenting it
			// first means destroying the pivot below does not destroy the camera with it.
			GameState.Instance().primaryCameraRoot.parent = null; 

			if (this.mDeathCamPivot != null)
			{
				Destroy(this.mDeathCamPivot);
			}
		}

        this.DiscardDeathScreenshot();
	}
	
	private IEnumerator IntroSkyMessage()
	{
		yield return new WaitForSeconds(1.0f);
		if (this.StoryMsgs != null)
		{
			// Fixed world position and intro template, half visibility, and 7 seconds. Because an
			// override position is given, the ahead-of-ship placement is skipped.
			this.AddSkyMessage(this.StoryMsgs.GetRandomMessage(), 7.0f, 0.0f, 0.5f, new Vector3(316,178,228), SkyMessageTemplate_Intro);
		}	
	}

	/// <summary>
	/// Requires the multiplier feature, then checks the tiers from highest down, so the best
	/// unlocked tier wins. The result is 1 with nothing unlocked and 6 with the fifth tier.
	/// </summary>
	public int GetStartMultiplier()
	{
		int startMulti = 1;

		if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.Feature_Multiplier))
		{
			if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.StartingMultiplier5))
			{
				startMulti = 6;
			}
			else
			{
				if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.StartingMultiplier4))
			    {
				    startMulti = 5;
			    }
			    else
			    {
				    if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.StartingMultiplier3))
				    {
					    startMulti = 4;
				    }
				    else
				    {
					    if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.StartingMultiplier2))
					    {
						    startMulti = 3;
					    }
					    else
					    {
						    if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.StartingMultiplier1))
						    {
							    startMulti = 2;
						    }
					    }
				    }
			    }
			}
		}

		return startMulti;
	}

    /// <summary>
    /// One-time setup before any round. It caches components and camera defaults, spawns the ground
    /// blur, and scales the controller capsule. It also registers this player with the game state
    /// and the HUD singleton.
    /// </summary>
    public void InitGameMode(PlayerDefinition PlayerDef)
    {
		if (this.StatsLogic() == null)
		{
			Debug.Log("StatsLogic() returned null in Player.Init()!");
		}

		if (this.Stats() == null)
		{
			Debug.Log("Stats() returned null in Player.InitGameMode()!");
		}

		// Cached transform used throughout physics. Nothing that reads myT can run before this
		// assignment.
		myT = this.transform;
		
		GameState.Instance().mPlayer = this;

        this.character = this.GetComponent<CharacterController>();
        // Added at runtime so game events triggered by the player have a script component to pass
        // as their source.
        this.scriptComponent = this.gameObject.AddComponent<SpawnObjectScriptBase>();
		
		this.playerDef = PlayerDef;
		
		hudObj = NGUIManager.Instance().gameHUD;
		
		// The field of view and aspect are captured once here. CleanupRound and the FOV lerps
		// return to this value.
		mCameraDefaultFOV = Camera.main.fieldOfView;
		mCameraDefaultAspect = Camera.main.aspect;
		
		mCamera = GameState.Instance().primaryCameraRoot;
		
		desiredFloatHeight = playerDef.floatHeight;

		GameState.Instance().GetCameraStartCoords(out mCameraStartPos, out mCameraStartRot);

		this.mHorizonOffset = GameState.Instance().sunPivot.mHorizonRootObjOffset;

        this.mCoinAudioSource = this.gameObject.AddComponent<AudioSource>();
		this.mMusicGenerator = GameState.Instance().mMusicGenerator;

		RaceTheSunHUD.Instance().SetPlayer(this);

		if(mGroundBlurPrefab != null)
		{
			mGroundBlurObj = (GameObject)Instantiate (mGroundBlurPrefab);
			groundBlurMat = mGroundBlurObj.GetComponent <MeshRenderer> ().material;
		}


		this.airBlurObj = GameObject.Find("SpeedLines");
		if (this.airBlurObj != null)
		{
			this.airBlurObj.GetComponent<MeshRenderer>().sharedMaterial = this.groundBlurMat;
			this.airBlurObj.GetComponent<MeshRenderer>().enabled = GameState.IsVRMode();
		}

		if (GameState.Instance().worldDef.showGround)
		{
			GameState.Instance().spawnManager.SetupShadowComponent(
				gameObject.GetComponent<PlaneShadow>(),
				mShipMesh);
		}

        float baseScale = this.playerDef.playerScale;

        // Must be computed before the capsule height is scaled below. For a height of 4 and a
        // scale of 1.5, it gives 3 − 2 = 1 unit of extra half-height.
        this.scaleHeightOffset = (baseScale * this.character.height / 2) - this.character.height / 2;

        // The capsule height and radius are scaled by the raw, unclamped value, while the mesh is
        // clamped inside SetupPlayerScale.
        this.SetupPlayerScale(baseScale);
        this.character.height = this.character.height * baseScale;
        this.character.radius = this.character.radius * baseScale;

        this.InitWingtipFX();
    }

    [NonSerialized]
    public SpawnObjectScriptBase scriptComponent = null;


	/// <summary>
	/// Only the ground blur object is owned and destroyed here. Other spawned effects are handed to
	/// the spawn manager's round cleanup.
	/// </summary>
	public void CleanupPlayerObjects()
	{
		if (this.mGroundBlurObj != null)
		{
			Destroy(this.mGroundBlurObj);
		}
	}

    /// <summary>
    /// Resets the ship for a new round and then starts the intro. The passed round stats become the
    /// backing store for pickups, score and distance, so this must run before Update can score
    /// anything.
    /// </summary>
    public void StartRound(CurrentRoundStats roundStats, PlayerDefinition PlayerDef)
    {
        // A death camera sequence left over from the previous round would otherwise keep slowing
        // the ship and swinging the camera.
        this.StopCoroutine("DoDeathSequence");

        // Assigned first because NumJumpPowerups, NumShieldPowerups and the HUD updates below all
        // read it.
        this.roundStats = roundStats;

		this.activatedHud = false;
			
        Transform start = GameState.Instance().mPlayerStartPoint;
        myT.position = start.position;
        myT.rotation = start.rotation;
        this.mShipPivot.localRotation = Quaternion.identity;

        //we have a special opening swoop on the default map. uniquely for it we will
        //start the player from far behind to allow that swoop (except for razorPlane, which starts close to road)
		if (GameState.Instance().worldDef.skipIntro || GameState.IsVRMode())
        {
            this.myT.position += new Vector3(GameState.Instance().spawnManager.GridSize() * 2.0f, 0.0f, 0.0f);
        }

		//Reset camera position and rotation
		mCamera.position = mCameraStartPos;
		mCamera.rotation = mCameraStartRot;
		
		// Applies the definition's default third-person offset. DoIntroSequence switches to first
		// person afterwards if that mode is saved.
		InitializeCameraRoot(PlayerDef.cameraOffset.ToVector(), Quaternion.Euler(PlayerDef.cameraRotation.ToVector()));
        
        // Doing a couple of flickers to prevent the initial mesh being drawn
		bool old = mJumpPowerupMesh.enabled;
		mJumpPowerupMesh.enabled = true;
		mJumpPowerupMesh.enabled = old;

		bool oldShield = mShieldPowerupMesh.enabled;
		mShieldPowerupMesh.enabled = true;
		mShieldPowerupMesh.enabled = oldShield;

        // Lifts the controller by the capsule growth computed in InitGameMode.
        character.Move(new Vector3(0.0f, this.scaleHeightOffset, 0.0f));

		roundStats.prevXPos = myT.position.x;

		//Now that our mesh is loaded with the mPlayer mesh
		//we can grab the left and right projectors and get at their material
        Material newMaterial1 = new Material(this.leftProjector.material);
        this.leftProjector.material = newMaterial1;
        Material newMaterial2 = new Material(this.rightProjector.material);
        this.rightProjector.material = newMaterial2;

        this.leftDecalMat = this.leftProjector.material;
        this.rightDecalMat = this.rightProjector.material;

        NGUIScreen_Badge.SetDecalToMaterial(this.leftDecalMat, GetTextureFromInt(Stats().leftDecal));
        NGUIScreen_Badge.SetDecalToMaterial(this.rightDecalMat, GetTextureFromInt(Stats().rightDecal));

		if (this.mGlowMesh != null)
		{
			// A per-ship glow material. UpdatePowerMeter tints it each frame, and it is shared
			// with both booster jets below.
			this.shipGlowMaterial = Instantiate(this.mGlowMesh.material) as Material;
		}
		else
		{
			Debug.Log("mGlowMesh was null!");
		}
		
		this.mGlowMesh.material = this.shipGlowMaterial;

		this.mBoosterJets[0].material = this.shipGlowMaterial;
		this.mBoosterJets[1].material = this.shipGlowMaterial;

        this.trailTwister = this.GetComponent<TrailTwist>();
        this.twistMaterial = this.twistShaderMesh.material;
		
		if (this.mTurnJets != null)
		{
			this.mTurnJets.SetActive(this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_TurningJets));
		}
		else
		{
			Debug.Log("mTurnJets were null!");
		}
		
		bRacing = true;
		
		// Boosts or power drops from last round are cleared, and maxSpeed itself is set at the end
		// of this method.
		maxSpeedTarget = playerDef.maxSpeed;

        this.hudObj.portalIndicatorObj.SetActive(GameState.Instance().inPortalWorld);

        this.mShieldPowerupMesh.enabled = NumShieldPowerups > 0;
        this.mJumpPowerupMesh.enabled = NumJumpPowerups > 0;
		
		//Player Power Stuff
		roundStats.bCurrentRegionTurnedLeft = false;
		roundStats.bCurrentRegionTurnedRight = false;
		// Starts at the top power level. UpdatePowerMeter(0) then sets the meter display and glow
		// before the first frame.
		this.mCurrentPowerMeterLevel = mPowerMeterLevels.Length - 1;
		this.mReducedPowerTime = 0.0f;
		this.mCurrentLightLevel = 1.0f;
		this.UpdatePowerMeter(0.0f);

        this.SetVisible(true);

        // Undoes the building-collision ignore set by DeathSequence.
        Physics.IgnoreLayerCollision(GameState.LAYER_BUILDINGS, 11, false);

        // Restore camera in case we are recycling from a game over where we zoomed out.
        this.StopCoroutine("DoGameOverCameraSequence");
        // Both are started by string name, so they can be stopped by name here. The game-over zoom
        // and any FOV lerp from the last round stop before the new one begins.
        this.StopCoroutine("LerpCameraFOVInternal");

        // Clears steering and velocity so no sideways drift or fall carries over between rounds.
        this.mTurnAccel = 0f;
        this.mDesiredVelocity = Vector3.zero;
		this.mPowerupBoostTimeLeft = 0.0f;

        roundStats.lastFrameDistance = 0.0;

        this.StopCoroutine("DoIntroSequence");

        this.sunWentDownThisRound = false;

        // Runs after the camera position was reset above. It restores the FOV and detaches the
        // camera from any death pivot.
        this.CleanupRound();

        this.bDead = false;

        this.mGyroWheel = 0.0f;
        // A null message clears any leftover text, whatever the stored priority.
        this.SetPlayerMessage(null);

        this.UpdateHUD_Jumps();
        this.UpdateHUD_Shields();

        // Stage -1 is the state before the first region starts, which gets the story intro
        // message.
        if (Stage() == -1)
        {
            StartCoroutine(IntroSkyMessage());
        }

        // Started by name so a later StartRound can stop it if a round restarts mid-intro.
        StartCoroutine("DoIntroSequence");
    
		this.maxSpeed = playerDef.maxSpeed;
        // The ship starts at full forward speed for the current stage rather than accelerating
        // from rest.
        this.mDesiredVelocity = new Vector3(this.CurrentMaxSpeed(), 0f, 0f);
    }

	public void ResetHud()
	{
		this.UpdateMultiplierHud();
		this.hudObj.UpdateAbilities();
		this.hudObj.ResetHud();
	}

	private int latestRoundTime = 0;

    public int LatestRoundTime()
    {
        return this.latestRoundTime;
    }
	
	/// <summary>
	/// Stops racing and input, records the round length in whole seconds, logs analytics, and
	/// starts the death camera sequence. DoGameOverCameraSequence later sets bReadyToRestart back
	/// to true.
	/// </summary>
	public void EndRound()
	{
        // Disable input until the player is ready to go again
        this.bReadyToRestart = false;

		bRacing = false;
		
		//Log analytic stats
		{
            // Truncated to whole seconds. A round of 83.9 seconds is recorded as 83.
            this.latestRoundTime = (int)(Time.time - this.roundStats.roundStartTime);

            Analytics.TrackEvent("Gameplay", "Finished_Round", "dist", (int)roundStats.distance);
            Analytics.TrackEvent("Gameplay", "Finished_Round", "Round_Time", this.latestRoundTime);
			Analytics.TrackEvent("Gameplay", "Finished_Round", "Regions_Cleared", this.Stage());
			Analytics.TrackEvent("Gameplay", "Finished_Round", "Score", (int)this.Score());
            Analytics.TrackEvent("Gameplay", "Finished_Round", "ExtraPoints", this.ExtraPoints());

            this.StartCoroutine("DoDeathSequence");

            // Stop counting round time played (otherwise it will continue to run during post-game ad break etc)
            GameState.Instance().StopCoroutine("CountRoundTimePlayed");

			Platform.StoreStats ();
		}
	}

    /// <summary>
    /// True only on the frame the action button goes down, so holding it does not re-trigger jumps.
    /// </summary>
    private bool HitActionKey()
    {
        if (cInput.GetButtonDown("Action"))
            return true;

        return false;
    }

    private bool WantsAccelerate()
    {
        if (cInput.GetButton("Action"))
            return true;

        return false;
    }
	
	/// <summary>
	/// Moves start toward target by at most speed, and never past it. With a speed of 20, 100
	/// toward 150 gives 120, while 140 toward 150 snaps to 150.
	/// </summary>
	public static float LinearLerp(float start, float target, float speed)
	{
		float diff = target - start;
		float ret = start + Mathf.Sign(diff) * speed;
		
		if (Mathf.Abs(diff) <= speed)
		{
			ret = target;
		}
		return ret;
    }

    /// <summary>
    /// While true, both Update and DoPhysics return early, leaving the scripted coroutine in full
    /// control of the ship and camera.
    /// </summary>
    public bool InShieldOrPortalEvent
    {
        get
        {
            return this.enteringPortal || this.inShieldCoroutine || this.inWarpCoroutine;
		}
	}

    /// <summary>
    /// Per-frame movement. It updates the speed cap, then steering velocity, then gravity and hover
    /// rebound. It moves the controller, rebuilds vertical velocity from the actual movement, and
    /// then drives ship roll, camera roll and round checks.
    /// </summary>
    private void DoPhysics()
    {
        if (this.playerDef == null)
        {
            return;
        }
		
		float deltaTime = Time.deltaTime;
		// A zero frame time (paused) would divide by zero when velocity is measured from the
		// movement below.
		if (deltaTime == 0.0f) 
		{
			return;	
		}
		
		// stuckFactor grows by 0.1 per building contact and decays toward 0 by dt.
		this.stuckFactor = Mathf.Max(0.0f, this.stuckFactor - Time.deltaTime);

		// While a boost runs, the boosted target set at pickup is left alone.
		if (this.mPowerupBoostTimeLeft <= 0f)
		{
            this.maxSpeedTarget = playerDef.maxSpeed * this.mPowerMeterLevels[this.mCurrentPowerMeterLevel].mSpeedScale;
		}

        // Returns before any movement, so the shield and warp coroutines can place the ship by
        // hand without physics fighting them.
        if (this.InShieldOrPortalEvent)
        {
            return;
        }
		
		if (this.maxSpeedTarget != this.maxSpeed)
		{
			// The cap rises at 200 units/s² but falls at only 50. For example, dropping from 300
			// to 200 takes two seconds.
			float step = 200.0f;
			if (this.maxSpeedTarget < this.maxSpeed)
			{
				step = 50.0f;
			}
			
			this.maxSpeed = LinearLerp(this.maxSpeed,
				                       this.maxSpeedTarget,
				                       step * deltaTime);
		}
		
		// Steering only runs while racing and alive. After death the last desired velocity keeps
		// carrying the ship while DoDeathSequence decays it.
		if (!this.bDead && bRacing)
		{
            this.UpdatePlayerDesiredVelocity();
		}

        RaycastHit ray;
        Vector3 gravity = Physics.gravity;

        Vector3 origin = myT.position;
        origin.y += this.character.center.y;

        // Ray distance from the capsule center at which the ship is at its hover height.
        float height = this.desiredFloatHeight + (this.character.height / 2.0f);
		// The downward ray is limited to the ship's current height, because ground is assumed at
		// or above y = 0. At height 0 or below no ray is cast, and the ship counts as being at
		// that height.
		float maxClimbDistance = Mathf.Abs(myT.position.y);

        // Set maxRaycastDistance based on optimal height. If the raycast doesn't collide, then our passed in max
        // distance value will stay intact. This allows the raycast not need to scan EVERYTHING as it was previously.
		float maxRaycastDistance = maxClimbDistance;
		// Only buildings and ground are hit, so pickups and other triggers below do not change the
		// hover height.
		if (maxClimbDistance > 0.0f && Physics.Raycast(origin, Vector3.down, out ray, maxClimbDistance, 1 << GameState.LAYER_BUILDINGS | 1 << GameState.LAYER_GROUND))
		{
			maxRaycastDistance = ray.distance;
		}

        // Positive when above hover height, negative when too low.
        float hDist = maxRaycastDistance - height;

		float floorRebound = 0.0f;
        if (hDist < 0)
        {
            // A spring term pushes up in proportion to how far below hover the ship is. The same
            // coefficient multiplied by upward velocity damps it, and the total is limited to
            // 0–100. At rebound force 50, half a unit low and no vertical speed, that gives 25.
            float reboundDamp = this.reboundForce * this.mDesiredVelocity.y;
            floorRebound = Mathf.Clamp(this.reboundForce * -hDist - reboundDamp, 0, 100);
        }

		// During the intro the ship is pinned to hover height with no gravity, so the opening
		// swoop flies flat.
		if (this.bDoingIntro && !this.bDead)
		{
			gravity = Vector3.zero;
			floorRebound = 0.0f;
	
			myT.position = new Vector3(myT.position.x,
			                           height,
			                           myT.position.z);
		}

        // More than one unit above hover counts as airborne for stats, wingtip effects and air
        // blur.
        this.isInAir = (hDist > 1.0f);
        this.mDesiredVelocity += (gravity + new Vector3(0, floorRebound, 0)) * deltaTime;

		Vector3 initialPosition = myT.position;
        Vector3 delta           = this.mDesiredVelocity * deltaTime;
		
		// The frame's drop may not take the ship below 65% of the hover distance. With a hover of
		// 10 and y = 7, a delta of -1 would reach 6 (below 6.5), so delta.y becomes -0.5.
		float allowMaxDropDistance = height * 0.65f;
		float toGroundCheck   = delta.y + myT.position.y - allowMaxDropDistance;
		if (toGroundCheck < 0)
		{
			//prevent forcing the player into the ground when we adjust their height
			//in response to ground height changing between frames
			delta.y -= toGroundCheck;
		}

		// The controller resolves collisions here, and OnControllerColliderHit runs during this
		// call and can change mDesiredVelocity.
		character.Move(delta);

        //recalc actual velocity in case we hit something
		Vector3 movement = myT.position - initialPosition;
		// Velocity actually achieved after collisions. Its sideways part also drives the camera
		// roll below.
		Vector3 blendedVelocity = movement / deltaTime;
		
		if (blendedVelocity.y > this.mDesiredVelocity.y)
		{
			//Vertical component of measured velocity should never
			//exceed our desired vert velocity only as a result of the 
			//with-ground position correction step.
			this.mDesiredVelocity.y = blendedVelocity.y;
		}
		
		this.UpdateGroundBlur();
		if (this.bRacing && !this.bDoingIntro)
		{
			float MAX_TURN_EUL = 45.0f;
			
			// Roll is read back through clamp180, so left and right turns compare as negative and
			// positive angles.
			float rollZ = clamp180((this.mShipPivot.localRotation.eulerAngles).z);

			float frameRollDiff = rollZ - this.lastFrameRoll;
			
			//NOTE: deltaRotSpeed isn't a perfect measure of the roll speed, 
			//but it's proxy enough for driving the twisted trail effect
			float deltaRotSpeed = frameRollDiff / Time.deltaTime;
			this.UpdateTrailTwist(deltaRotSpeed);
			
			this.lastFrameRoll = rollZ;
			
			// Roll as a fraction of 60°. It weakens corrections that push against the current turn
			// as the bank gets steeper.
			float rollPct = Mathf.Clamp(Mathf.Abs(rollZ) / 60.0f, 0.0f, 1.0f);
			float rollScale = 1.0f - rollPct;
			
			// use the steering speed to determine the ship's angle
			float turnAccelAngle = -this.mTurnAccel * MAX_TURN_EUL;
			
			const float SPEED = 5.0f;
			float tScale = Mathf.Clamp(Time.deltaTime * SPEED, 0f, 1.0f);
			// Blends the input-driven bank toward the current roll by dt × 5. At 60 fps each frame
			// closes about 8% of the gap, which smooths the banking.
			turnAccelAngle = turnAccelAngle * tScale + rollZ * (1 - tScale);
	
			// Keeps the blended bank within ±45°.
			turnAccelAngle = Mathf.Clamp(turnAccelAngle, -MAX_TURN_EUL, MAX_TURN_EUL);
			// A barrel roll overrides normal banking and writes the roll angle directly from its
			// progress.
			if (doingBarrelRoll)
			{
				// At 2 per second the roll lasts half a second. The flag clears on the first frame
				// past 1, and that frame still writes a slightly over-rotated angle.
				this.barrelRollPct += Time.deltaTime * 2f;
				if (this.barrelRollPct > 1f)
				{
					this.doingBarrelRoll = false;
				}

				float barrelRollRot = 360f * this.barrelRollDirection * this.barrelRollPct;
				this.mShipPivot.eulerAngles = new Vector3(0f, this.mShipPivot.eulerAngles.y, barrelRollRot);
			}
			else
			{
                // Rotation needed this frame to reach the blended bank.
                float deltaAngle = turnAccelAngle - rollZ;
				
				// When the input is turning one way but the needed roll goes the other way, the
				// correction is scaled by (1 − roll/60). At a 30° bank it is halved.
				if (this.mTurnAccel != 0.0f && Mathf.Sign(this.mTurnAccel) != Mathf.Sign(deltaAngle))
				{
				    deltaAngle *= rollScale;
				}
				
                this.mShipPivot.Rotate(Vector3.forward, deltaAngle, Space.World);
			}

			// Pitch is zeroed every frame, so only yaw and roll survive on the pivot.
			this.mShipPivot.eulerAngles = new Vector3(0f, this.mShipPivot.eulerAngles.y, this.mShipPivot.eulerAngles.z);
			rollZ = clamp180(this.mShipPivot.eulerAngles.z);

            // A wingtip effect shows only on a bank steeper than 40.5°, while grounded and not
            // rolling. Index 1 is the negative-roll side and index 0 the positive side.
            this.UpdateWingtipFX(1, rollZ < -MAX_TURN_EUL * 0.9f && !this.isInAir && !this.doingBarrelRoll);
            this.UpdateWingtipFX(0, rollZ > MAX_TURN_EUL * 0.9f && !this.isInAir && !this.doingBarrelRoll);
			
			if (this.mCamera && !this.bDoingIntro)
			{
				//left right input determines gyrowheel speed
                float turnPct = blendedVelocity.z / playerDef.maxStrafeSpeed;
				
				//gyro wheel is based on initial steering input, it should not be influced by the ship orientation
				float gyroWheelSpeed = clamp180(turnPct * 5.0f);
				// Target camera roll in degrees: five times the sideways speed as a fraction of
				// the max strafe speed, offset by mGyroWheel. At half strafe speed that is 2.5°.
				gyroWheelSpeed += -this.mGyroWheel;
				
				// The camera is rotated by target minus current roll each frame, so its roll
				// reaches the target in one step.
				float curCamRoll = clamp180(this.mCamera.localRotation.eulerAngles.z);
				
				
				// The drift is what is used to rotate the camera, but it should only effect the camera...not the gyrowheel and such
				float driftSpeed = gyroWheelSpeed - curCamRoll;
			
				// In VR the headset owns the camera orientation, so no roll is applied.
				if (!GameState.IsVRMode())
				{
		            this.mCamera.Rotate(Vector3.forward, driftSpeed, Space.World);
				}
			}
			
			//If we're still holding down the jump key, then the player must've
			//acquired a jump powerup mid-hold. 
			if (this.roundStats.numJumpPowerups > 0 && bPendingAction)
			{
				// Jump is pressed in Update but applied here, so the impulse lands in the same
				// frame as the physics step.
				this.DoJump();
                this.bPendingAction = false;
            }
            
			// The HUD appears only after 500 units. On the first two rounds played, the steering
			// hint is also offered.
			if (!hudObj.gameObject.activeInHierarchy && this.roundStats.distance > 500)
			{
                NGUIManager.ActivateCodeEvent("GameHud_Activate");

				if (this.StatsLogic().GetStat(this.Stats(), PlayerStatType.RoundsPlayed, true) < 2)
				{
                    HintManager.TryHint(HintType.Steer);
				}

                this.activatedHud = true;
			}
			
			// After the first 5 units, nearly stopping counts as stuck: below 10% of the base max
			// speed, and with some light left, it uses a shield or kills the ship.
			if (this.roundStats.distance > 5.0)
			{
				// Uses the controller's measured velocity, so a ship pinned against a wall is
				// caught even while its desired velocity is still high.
				if (this.character.velocity.x < this.MaxSpeedDefault() * 0.1f)
				{
		 			if (!this.bNoDeath && !this.inShieldCoroutine && !this.bDead && this.CurrentLightLevel > 0)
					{
                        if (this.NumShieldPowerups > 0)
                        {
                            StartCoroutine(DoShieldEvent());
                        }
                        else
                        {
                            Debug.Log("stuck crash");
                            this.mDesiredVelocity = Vector3.zero;
                            this.Die();
                        }
					}
				}
			}
		}
		
		// Falling below y = -200 leaves the round through the launch screen instead of the death
		// sequence.
		if (myT.position.y < -200f)
		{
            FellOutOfWorld();
        }
        
		// Consumed or dropped every frame that reaches here, so a press with no jump pickup does
		// not fire later. Early returns above leave it set.
		this.bPendingAction = false;
    }
	
	/// <summary>
	/// Keeps the horizon and ground object centered under the camera at height 0, so the finite
	/// ground mesh always fills the view.
	/// </summary>
	private void UpdateHorizonAndGround()
	{
		Vector3 horizonPos = this.mCamera.position;
		horizonPos.y = 0;
		
		//We don't render the horizon on our VR-less world
		GameObject horizonRoot = GameState.Instance().mHorizonRoot;
		if (horizonRoot != null)
		{
			horizonRoot.transform.position = horizonPos;
		}
		
		GameObject groundObj = GameState.Instance().mGroundObject;
		groundObj.transform.position = horizonPos;
	}
	
	/// <summary>
	/// Turns roll speed into a twist amount. The target is -0.25 × roll speed (0.15 during a barrel
	/// roll), limited to ±150, then averaged half-and-half with the previous value. At -200°/s the
	/// target is 50, so from 0 the value goes 25, 37.5, and so on.
	/// </summary>
	private void UpdateTrailTwist(float rollSpeed)
	{
		float targetTwist = -rollSpeed * 0.25f;
		
		const float SMOOTH_SCALE = 0.5f;
		const float SLOW_SPIN_SCALE = 0.15f;
		const float MAX_SPINS = 150.0f;
		
		if (this.doingBarrelRoll)
		{
			targetTwist = -rollSpeed * SLOW_SPIN_SCALE;
		}
		
		targetTwist = Mathf.Clamp(targetTwist, -MAX_SPINS, MAX_SPINS);
		this.currentTwistValue = targetTwist * SMOOTH_SCALE + this.currentTwistValue * (1.0f - SMOOTH_SCALE);
		
		// The trail component and the shader read the same smoothed value, so the effect and the
		// material stay in step.
		trailTwister.twistValue = this.currentTwistValue;
		
		//For some reason the tilde shift shader uses rads instead of degs
		this.twistMaterial.SetFloat("_Amount", -this.currentTwistValue * Mathf.Deg2Rad);
	}
	
	public void NotifyHitCloud()
	{
		this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.CloudsTouched);
	}
	
	public Vector3 MeasuredVelocity()
	{
		return this.character.velocity;
	}
	
	/// <summary>
	/// Falling out of the world skips the death sequence and score screen, going straight to the
	/// launch screen.
	/// </summary>
	private void FellOutOfWorld()
	{
        GameState.Instance().GotoLaunchScreen(true, false);
	}

    private bool activatedHud = false;
	
	/// <summary>
	/// On pause, the game HUD is forced on so the pause UI has it. On unpause, the action key is
	/// ignored for 0.05 seconds so the press that closed the pause screen does not trigger a jump.
	/// </summary>
	public void SetPaused(bool paused)
	{
		if (paused)
		{
			if (!this.activatedHud)
			{
                NGUIManager.ActivateCodeEvent("GameHud_Activate");
				this.activatedHud = true;
			}
		}
		else
		{
			//prevent accidentally using an object when pause-screen closes
			this.actionDebounce = Time.time + 0.05f;
		}
	}

	/// <summary>
	/// Picks water or default wingtip effects by the world's ground type. It must run before
	/// UpdateWingtipFX indexes wingTipFX.
	/// </summary>
	private void InitWingtipFX()
	{
		if (GameState.Instance().spawnManager.worldDef.groundIsWater)
		{
			this.wingTipFX[0] = this.wingTipFX_Water[0];
			this.wingTipFX[1] = this.wingTipFX_Water[1];
		}
		else
		{
			this.wingTipFX[0] = this.wingTipFX_Default[0];
			this.wingTipFX[1] = this.wingTipFX_Default[1];
		}
	}

	private void UpdateWingtipFX(int index, bool state)
	{
		if (this.wingTipStates[index] != state)
		{
			this.wingTipFX[index].SetActive(state);
			this.wingTipStates[index] = state;
		}
	}

    /// <summary>
    /// Ten percent of the base max speed. Below it with no light left, Update ends the round as a
    /// sunset.
    /// </summary>
    private float MinSpeed()
    {
        return this.playerDef.maxSpeed * 0.1f;
    }
	
	/// <summary>
	/// Per-frame entry point. It skips edit mode and scripted events, handles input and engine
	/// pitch, updates meter, distance and score while playing, handles debug keys, then runs
	/// physics and moves the horizon.
	/// </summary>
	private void Update()
    {
        if (playerDef == null || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
            return;

        if (this.InShieldOrPortalEvent)
        {
            return;
        }
		
        GameState gs = GameState.Instance();
        CurrentGameState curState = gs.mCurrentState;

        // Only flags the jump. DoPhysics applies it, and the debounce set in SetPaused blocks it
        // for a moment after unpausing.
        if (!gs.Paused() && this.HitActionKey() && this.NumJumpPowerups > 0 && Time.time > this.actionDebounce)
        {
            this.bPendingAction = true;
        }

        if (!gs.Paused() && cInput.GetButtonDown("CameraToggle") && !bDead)
        {
            ToggleCameraMode();
        }

        if (engineAudioSource != null)
        {
            // Engine pitch follows forward speed relative to the base max, limited to 0.25–1.5. At
            // 1.5 times the base speed it reaches the upper limit.
            float velocityScalar = mDesiredVelocity.x / this.MaxSpeedDefault();
            engineAudioSource.pitch = Mathf.Clamp(velocityScalar, 0.25f, 1.5f);
        }

        // Early out if the game is over
        if (curState == CurrentGameState.GS_GameOver)
            return;

        if (curState == CurrentGameState.GS_Playing)
        {
            this.UpdatePowerMeter(Time.deltaTime);

            // With no light and the ship slowed below MinSpeed, the round ends as a sunset rather
            // than a crash.
            if (this.CurrentLightLevel == 0.0f && this.mDesiredVelocity.x < this.MinSpeed())
            {
                this.NotifySunWentDown();
            }

            // The distance before the update, so this frame's progress can be measured.
            double lastDist = roundStats.distance;
            this.UpdateDistanceTraveled();

            if (!this.bDead && this.mDesiredVelocity != Vector3.zero && this.bRacing)
            {
                // Only forward progress is scored. It is zero while dead, stopped or not racing,
                // and never negative.
                roundStats.lastFrameDistance = GameUtilities.Max(0, (roundStats.distance - lastDist));
            }
            else
            {
                roundStats.lastFrameDistance = 0;
            }

            // No points accrue while the shield sequence holds the ship in place.
            if (!this.inShieldCoroutine)
            {
                this.AddPoints((float)(roundStats.lastFrameDistance * this.mPointsPerDistance));
            }

            // The score text is rebuilt only on even frames, halving the string formatting cost.
            if (Time.frameCount % 2 == 0)
            {
                hudObj.scoreLabel.text = roundStats.score.ToString("n0");
            }
        }

        bool cheatKeysEnabled = false;
        // The debug keys below work only in development builds. Each simulates a pickup, death,
        // stage skip or stat change for testing.
        if (Debug.isDebugBuild || cheatKeysEnabled)
        {
            if (Input.GetKeyDown(KeyCode.T) && gameEventTest != string.Empty)
            {
                GameEventStateManager.Instance().ExecuteEvent(gameEventTest, this.scriptComponent);
            }

            if (Input.GetKeyDown(KeyCode.U))
            {
				GameState.Instance().SpawnManager().OverrideStage(this.Stage() + 1);
                this.SetPlayerMessage("Stage Override: " + this.Stage(), 3.0f, 10, true);
			}

            // Trigger a speed boost
            if (Input.GetKeyDown(KeyCode.S))
            {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Boost, null);
            }

			// Trigger a tri (gold)
			if (Input.GetKeyDown(KeyCode.G))
			{
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Coin, null);
			}
			
            if (Input.GetKeyDown(KeyCode.J))
            {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                this.Die();
            }

            if (Input.GetKeyDown(KeyCode.C))
            {
                // Multiplies the round score by ten. It is only reachable through the debug keys.
                this.roundStats.score = this.roundStats.score * 10;
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Shield, null);
            }

			if (Input.GetKeyDown(KeyCode.W))
			{
                StartCoroutine(DoRegionWarp());
			}

            // Level-up from debug keyboard input
            if (Input.GetKeyUp(KeyCode.L))
            {
                this.StatsLogic().ForceLevelUp(this.Stats());
				this.StatsLogic().AutoUnlockItemsFromLevel(this.Stats());
                this.SetPlayerMessage("Forced Player Level: " + this.Stats().Level, 1.0f, 10);
            }

            // Complete objectives debug keyboard input
            if (Input.GetKeyUp(KeyCode.O))
            {
                this.StatsLogic().ForceObjectiveFinish(this.Stats(), -1);
            }
        }

        //*** Update positions ***

		//Update speed and horizontal movements
		DoPhysics();
		
		// Runs after DoPhysics, so the horizon follows the camera's position for this frame.
		UpdateHorizonAndGround();
	}
	
	/// <summary>
	/// Adds the ship's forward x-progress since the last call to the round distance. It reports
	/// whole-unit changes to the persistent stats, and does the same for distance flown while
	/// airborne.
	/// </summary>
	void UpdateDistanceTraveled()
	{
		// Returns before updating prevXPos. DoIntroSequence resets prevXPos when the intro ends,
		// so the intro flight is never counted.
		if (this.bDoingIntro)
		{
			//Avoid counting intro distance. It's abit of a skew to distance measurement - but it
			//helps push the player to open the gates early.
			return;
		}

		// Backward movement counts as zero, so bouncing off a wall never reduces distance.
		float newDist = Mathf.Max(0.0f, myT.position.x - roundStats.prevXPos);
		roundStats.distance += newDist;

		int intDistance = (int)(roundStats.distance);
		
		// Stats receive whole units only. Going from 99.7 to 100.2 reports 1, and the fraction
		// carries in the float total.
		if (intDistance != roundStats.intDistance)
		{
			int deltaDist = intDistance - roundStats.intDistance;
			roundStats.intDistance = intDistance;
			
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.DistanceTraveled, deltaDist);
		}
		
		//If we are in the air, increment how far we've traveled whilst in the air
		if (this.IsInAir())
		{
			// Air distance has its own float total and integer mark, so it reports whole units the
			// same way.
			roundStats.currentRoundDistanceTraveledInAir += newDist;
			int iDist = (int)(roundStats.currentRoundDistanceTraveledInAir);
			if (iDist != roundStats.intAirDistance)
			{
				int delta = iDist - roundStats.intAirDistance;
				roundStats.intAirDistance = iDist;
				
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.DistanceTraveled_InAir, delta);
			}
		}

        // Must run every counted frame, otherwise the next call would count the same stretch
        // again.
        roundStats.prevXPos = myT.position.x;
	}
	
	/// <summary>
	/// Builds the horizontal desired velocity. Forward speed accelerates toward the cap. Sideways
	/// speed comes from steering input, with friction, agility scaled by forward speed, a boost
	/// when reversing direction, and a taper near the strafe limit. The vertical part is kept
	/// unchanged.
	/// </summary>
	private void UpdatePlayerDesiredVelocity()
	{
		float horiz = 0.0f;
		float accelFwd = this.accel;
		float maxSpeedFwd = this.CurrentMaxSpeed();
		
		float accelRight = playerDef.strafeAccel;
		float maxSpeedLR = playerDef.maxStrafeSpeed;
		float strafeFriction = playerDef.strafeBrakeFriction;
		
		Vector3 fwd = myT.forward;
		Vector3 right = myT.right;
		
		//Cap the input speeds on the left/right axis, since we only pass these
		//inputs through as a fraction of their speed already..
		float currentFwdSpeed = Vector3.Dot(this.mDesiredVelocity, fwd);
		
		// Current forward speed as a fraction of the base max speed. Strafe agility and friction
		// scale with it.
		float desiredFwdSpeedScalar = currentFwdSpeed / playerDef.maxSpeed;
		
		//Power ups: since the current fwd speed has been boosted by an arbitrary amount, lets adjust
		//our effect. This way if we load in at our max power speed, we don't suddenly have the same 
		//"commit speed" that the old power level 0 had.	
		if (this.mPowerupBoostTimeLeft > 0.0f)
		{
			// The boost timer counts down only here, so it is frozen whenever steering is skipped
			// (dead, not racing, or in a scripted event).
			this.mPowerupBoostTimeLeft -= Time.deltaTime;
			accelFwd *= this.mPowerupBoostAccelScale;
			
			// When the timer runs out, EndBooster resets the target, and DoPhysics then ramps the
			// cap down at 50 units/s².
			if (this.mPowerupBoostTimeLeft <= 0.0f)
			{
				//Tween the max speed target back down to our original one
				this.EndBooster();
			}
		}
		
		float maxSpeedLrFactor = desiredFwdSpeedScalar;
		float strafeAccelFactor = desiredFwdSpeedScalar;
		
		// Above the base max speed, agility grows at reduced rates. At 1.4 times the base, the
		// strafe cap scale is 1 + 0.4 × 0.5 = 1.2 and the acceleration scale is 1 + 0.4 × 0.2 =
		// 1.08.
		if (desiredFwdSpeedScalar > 1.0f)
		{
			//Beyond our max fwd speed, we still want to boost our LR agility, but
			//not quite as fast as it scales at lower fwd speeds (not to mention that
			//the movement is quite juicy at the higher speeds already...
			maxSpeedLrFactor = 1.0f + ((desiredFwdSpeedScalar - 1.0f) * 0.5f); 
			strafeAccelFactor = 1.0f + ((desiredFwdSpeedScalar - 1.0f) * 0.2f); 
		}
		
		maxSpeedLR *= maxSpeedLrFactor;
		accelRight *= strafeAccelFactor;
		// Friction is not tapered this way, so it keeps growing linearly with forward speed.
		strafeFriction *= desiredFwdSpeedScalar;

        if (Debug.isDebugBuild && Input.GetKey(KeyCode.LeftShift))
        {
            accelRight *= 2.0f;
        }

        bool usesMobileControls = false;
		usesMobileControls |= Application.platform == RuntimePlatform.Android;
		usesMobileControls |= Application.platform == RuntimePlatform.IPhonePlayer;

        // On mobile, touch input wins when it is nonzero. With no touch, the regular axis is read
        // as on other platforms.
        bool skipRtsHorizInput = true;
        if (usesMobileControls)
        {
            horiz = this.GetMobileSteeringInput();
            if (horiz != 0)
            {
                skipRtsHorizInput = false;
            }
        }

        if (skipRtsHorizInput)
        {
			horiz = RTSInput.GetAxis("Horiz");

            // An input of 0.95 already counts as full deflection, so an analog stick that does not
            // reach its edge still gives full turning.
            horiz = Mathf.Clamp(horiz / 0.95f, -1.0f, 1.0f);
			
			// Inputs beyond ±0.05 mark the region as having turned that way, which AdvanceToStage
			// uses for the left-only and right-only stats.
			if (horiz > 0.05)
			{
				this.roundStats.bCurrentRegionTurnedRight = true;
			}
			
			if (horiz < -0.05)
			{
				this.roundStats.bCurrentRegionTurnedLeft = true;
			}
			
			// Any nonzero input short of full is taken as analog input, and analytics is told once
			// per instance.
			if (!usedGamepad && horiz != 0 && Mathf.Abs(horiz) < 1.0f)
			{
				usedGamepad = true;
                Analytics.TrackEvent("Gameplay", "Input", "Used_Analog_Input");
			}

			// VR steering replaces the axis whenever it reports a value.
			if (GameState.IsVRMode())
			{
				float vrSteer = 0.0f;
                if (VRControls.GetVRSteering(out vrSteer))
				{
					horiz = vrSteer;
				}
			}
		}

		//barrel roll!!!
		float maxStrafeForwardRatio = (-this.character.velocity.z / playerDef.maxStrafeSpeed);
		// The ratio is the sideways velocity as a fraction of max strafe speed, with the sign
		// flipped so it is on the same scale as the input.
		float maxStrafeRatioSign = Mathf.Sign(maxStrafeForwardRatio);
		// A roll fires when the input opposes the current sideways motion by more than 1.8
		// combined. For example, a ratio of 0.9 with input -1 gives a difference of 1.9.
		if (!this.doingBarrelRoll && maxStrafeRatioSign != Mathf.Sign(horiz) &&
		    Mathf.Abs(maxStrafeForwardRatio - horiz) > 1.8f)
		{
			this.doingBarrelRoll = true;
			this.barrelRollPct = 0f;
			this.barrelRollDirection = -Mathf.Sign(horiz);
            roundStats.barrelRollsThisRegion++;
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.BarrelRolls);
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.BarrelRolls_Region);
		}
		
		float deltaT = Time.deltaTime;
		// Steering is ignored for the first 10 units and during the intro. The barrel roll check
		// above uses the input before it is zeroed.
		if (Distance() < 10 || this.bDoingIntro)
		{
            horiz = 0f;
		}

        // Friction fades as input grows. Full input removes strafe braking, and no input applies
        // all of it.
        float frictionScale = 1.0f - Mathf.Min(Mathf.Abs(horiz), 1.0f);
        strafeFriction *= frictionScale;
		
        currentFwdSpeed += accelFwd * deltaT;

        if (currentFwdSpeed > maxSpeedFwd)
        {
            currentFwdSpeed = maxSpeedFwd;
        }

        Vector3 fwdComponent = currentFwdSpeed * fwd;

        //Update the left-right component of velocity
        float currentLRSpeed = Vector3.Dot(this.mDesiredVelocity, right);

        //We will always fight against the -right vectoring of our current LR velocity
		currentLRSpeed *= (1.0f - deltaT * strafeFriction);
		
		// Stored as the banking input for DoPhysics as well as the sideways acceleration.
		this.mTurnAccel = horiz;
		if (StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_TurningJets))
		{
			this.mTurnAccel *= this.mTurningJetsMod;
		}

        float appliedAccelRight = this.mTurnAccel;

        // Sideways speed as a fraction of its cap, from 0 to 1.
        float lrPct = Mathf.Min(1.0f, Mathf.Abs(currentLRSpeed / maxSpeedLR));

        // Steering against the current drift gets extra acceleration. With a switch-back increase
        // of 1 at 60% of the cap, acceleration is multiplied by 1.6.
        if (Mathf.Abs(this.mTurnAccel) > 0.05f && Mathf.Abs(currentLRSpeed) > 0.01f && Mathf.Sign(this.mTurnAccel) != Mathf.Sign(currentLRSpeed))
        {
            float curI = 1.0f + (this.switchBackAccelIncrease * lrPct);
            appliedAccelRight *= curI;
        }
        else
        {
            // Steering with the drift tapers off as speed nears the cap. At 60% the factor is √(1
            // − 0.36) = 0.8, and at the cap it is 0.
            float invI = 1.0f;
            if (lrPct > 0.01f)
            {
                invI = Mathf.Sqrt(1.0f - lrPct*lrPct);
            }

            appliedAccelRight *= invI;
        }

        currentLRSpeed += appliedAccelRight * accelRight * deltaT;

		// A hard clamp keeps any leftover acceleration from exceeding the strafe cap.
		if (Mathf.Abs(currentLRSpeed) > maxSpeedLR)
		{
			currentLRSpeed = Mathf.Sign(currentLRSpeed) * maxSpeedLR;
		}

        Vector3 rightComponent = currentLRSpeed * right;

        // The vertical component comes from the stored velocity, since gravity and rebound are
        // applied in DoPhysics.
        this.mDesiredVelocity = fwdComponent + rightComponent + (Vector3.up * this.mDesiredVelocity.y);
    }

    /// <summary>
    /// Display label for the iOS touch mode. An unknown mode gives an empty string.
    /// </summary>
    public static string GetIOSTouchModeLabel(IOSTouchMode forMode)
    {
        switch (forMode)
        {
            case IOSTouchMode.TouchArea:
                return "Regular Touch";

            case IOSTouchMode.ForceTouch:
                return "3D Touch";

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns steering from -1 to 1 from touch. Force-touch mode averages signed pressure over all
    /// touches. Otherwise a held press steers by how far it is from screen center.
    /// </summary>
    private float GetMobileSteeringInput()
    {
        float horiz = 0.0f;

        bool forceTouch = GameState.Instance().currentIOSTouchMode == IOSTouchMode.ForceTouch;

        if (forceTouch)
        {
            Touch[] touches = Input.touches;
            for (int i = 0; i < touches.Length; ++i)
            {
                // Pressure is measured against 75% of the maximum, so a three-quarter press
                // already counts as full.
                float pressure = Mathf.Min(1.0f, touches[i].pressure / (touches[i].maximumPossiblePressure * 0.75f));
                // Touches on the left half of the screen give negative values and steer left.
                float screenPct = Mathf.Clamp((touches[i].position.x / Screen.width - 0.5f) * 2.0f, -1.0f, 1.0f);

                if (screenPct < 0)
                {
                    pressure *= -1;
                }

                horiz += pressure;
            }
            // Averaging means a left and a right touch of equal pressure cancel to zero.
            if (touches.Length > 0)
            {
                horiz /= touches.Length;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            float screenPct = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f) * 2.0f, -1.0f, 1.0f);
            // The outer 40% of each half saturates. A press at 65% of the width gives a screen
            // value of 0.3 and steering 0.5, and at 80% or beyond it is full right.
            float zone = 0.6f;

            if (screenPct > 0)
            {
                horiz = Mathf.Min(screenPct / (zone), 1.0f);
            }
            else
            {
                horiz = Mathf.Max(screenPct / (zone), -1.0f);
            }
        }

        return horiz;
    }

	/// <summary>
	/// Ends the round without the crash sequence: no explosion effect and the ship stays visible.
	/// </summary>
	public void NotifySunWentDown()
	{
		this.bDead = true;

        this.EndRoundCommon("The sun went down and you ran out of solar energy.");
        Analytics.TrackEvent("Gameplay", "SunSet");
    }
	
	/// <summary>
	/// Crash sequence. It waits one frame so collision and camera state settle, limits the ship's
	/// drift speed, ends the round, spawns the explosion and ember effects, and hides the ship.
	/// </summary>
	private IEnumerator DeathSequence(string deathMessage)
    {
        //prevent the object colliding with the ground
        Physics.IgnoreLayerCollision(GameState.LAYER_BUILDINGS, 11, true);
		
		//wait for end of frame to ensure collisions are settled
		//and camera is in its final position.
		yield return new WaitForEndOfFrame();

		//max death velocity so you don't fling 1,000 miles away
        const float maxDeathVelocity = 50;
        // Velocity after a crash is limited to 50 so DoDeathSequence does not throw the wreck far
        // across the map.
        if (this.mDesiredVelocity.magnitude > maxDeathVelocity)
        {
            this.mDesiredVelocity = this.mDesiredVelocity.normalized * maxDeathVelocity;
        }

        // Clears this frame's distance so nothing more is scored after the crash.
        this.roundStats.lastFrameDistance = 0;
        this.EndRoundCommon(deathMessage);

		//Spawn a one-shot particle system on the player's position
		if (this.mDeathFXTemplate != null)
		{
			this.spawnedDeathFX = Instantiate(this.mDeathFXTemplate.gameObject, 
				                              myT.position,
				                              myT.rotation) as GameObject;
			
			GameState.Instance().spawnManager.AddRoundCleanupObj(this.spawnedDeathFX);
            // The explosion is destroyed after 10 seconds. The embers rely on round cleanup alone.
            Destroy(this.spawnedDeathFX, 10.0f);
		}

		if (this.mDeathEmberFXTemplate != null)
		{
			GameObject emberObj = Instantiate(this.mDeathEmberFXTemplate.gameObject,
			                                  myT.position,
				                              myT.rotation) as GameObject;
			
			GameState.Instance().spawnManager.AddRoundCleanupObj(emberObj);
		}
		
		//turn off visible ship
		SetVisible(false);
		yield return null;
    }

    /// <summary>
    /// ReadPixels copies from the active render target, so this needs to run after the frame has
    /// been rendered.
    /// </summary>
    public void CaptureDeathScreenshot()
    {
        // Grab screenshot to use behind game over UI
        this.deathScreenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        this.deathScreenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        this.deathScreenshot.Apply();
    }

    public void WriteDeathScreenshot()
    {
        if (this.deathScreenshot != null)
        {
            // Write screen capture for feed
            File.WriteAllBytes(GameState.ENDGAME_SCREENSHOT_PATH, this.deathScreenshot.EncodeToPNG());
            Destroy(this.deathScreenshot);
        }
    }

    /// <summary>
    /// Releases the texture and clears the reference, so a later WriteDeathScreenshot call has
    /// nothing to write.
    /// </summary>
    public void DiscardDeathScreenshot()
    {
        if (this.deathScreenshot != null)
        {
            Destroy(this.deathScreenshot);
            this.deathScreenshot = null;
        }
    }

    public string DeathMethod
    {
        get
        {
            return this.deathMethodStr;
        }
    }

    private Texture2D deathScreenshot = null;

    /// <summary>
    /// Only the first call in a round does anything. It records the cause for DeathMethod, builds
    /// the game-over message and starts DeathSequence. A null or empty cause gives the generic
    /// message.
    /// </summary>
    public void Die(string deathMethod = null)
    {
        if (!this.bDead)
        {
            string messageStr = "Death: Inevitable, yet unexpected.";
            if (deathMethod != null && deathMethod != string.Empty)
            {
                this.deathMethodStr = deathMethod;
                messageStr = "\nMethod of death: \n" + deathMethod;
            }
            else
            {
                this.deathMethodStr = string.Empty;
            }

            this.bDead = true;
            this.StartCoroutine(DeathSequence(messageStr));
        }
    }

    /// <summary>
    /// Ends the round with a custom message. It does not check or play the crash sequence, and it
    /// sets bDead through EndRoundCommon.
    /// </summary>
    public void ForceGameOver(string message)
    {
        this.EndRoundCommon(message);
    }

    private string scoreString = string.Empty;
	
    /// <summary>
    /// Common end-of-round path. It stops the meter blink, ends any boost, saves high scores,
    /// notifies the game-over screen, hides the pickup icons, tells the game state and music, and
    /// widens the camera view.
    /// </summary>
    private void EndRoundCommon(string deathMessage)
    {
        // BlinkMeter is started by name in UpdatePowerMeter, so stopping it by name works here.
        this.StopCoroutine("BlinkMeter");

        this.bDead = true;

		//If we're still in a booster when we die, return to normal
		//before calculating final score...
		if (this.mPowerupBoostTimeLeft > 0)
		{
			// Ending the boost here resets the speed target before the score is read. EndBooster
			// skips its FOV change because bDead is already true.
			this.EndBooster();
		}

        long roundScore = roundStats.score;

        bool newHighscore = this.SetHighscoreIfNecessary(roundScore);

        NGUIScreen_GameOver gameOverScreen = NGUIManager.Instance().screen_GameOver.GetComponent<NGUIScreen_GameOver>();
		gameOverScreen.NotifyRoundFinished(deathMessage, newHighscore);

        // Visuals only: the jump and shield counts stay in roundStats until the next StartRound.
        this.DisableJumpPowerup(true);
        this.DisableShieldPowerup(true);

		GameState.Instance().NotifyPlayerDied();
		this.mMusicGenerator.PlayerDied();

		if (!GameState.IsVRMode())
		{
			// A 10° wider view over 0.8 seconds zooms out for the death view.
			this.LerpCameraFov(this.mCameraDefaultFOV + 10, 0.8f);
		}
    }

	/// <summary>
	/// Runs after EndRound. Outside VR it parents the camera to a pivot on the ship, offsets it 80
	/// units sideways and swings it over 4 seconds while the ship coasts to a stop. It ends only
	/// after both the swing and the slowdown finish.
	/// </summary>
	private IEnumerator DoDeathSequence()
	{
		if (GameState.IsVRMode())
		{
			StartCoroutine("DoGameOverCameraSequence");
			// VR gets a fixed pull-back instead of a swing. Velocity is not decayed here.
			this.mCamera.position += new Vector3(-80.0f, 45.0f, 0.0f);
			yield break;
		}

		//Swing the camera out to the side of the ship while it slows down
		GameObject camPivot = new GameObject();
		camPivot.transform.position = myT.position;
		camPivot.transform.parent = myT;
		// The camera follows the pivot, so the pivot's rotation swings the camera around the ship.
		// mDeathCamPivot lets CleanupRound destroy it later.
		this.mCamera.parent = camPivot.transform;
		this.mDeathCamPivot = camPivot;

		Quaternion startRot = camPivot.transform.rotation;
		// Target orientation: turned 90° around to the side, tilted down 45° and up 5°.
		Quaternion targetRot = camPivot.transform.rotation * Quaternion.Euler(new Vector3(5.0f, 90.0f, -45.0f));

		Vector3 camLocalPos = this.mCamera.localPosition;
		camLocalPos.x = -80.0f;
		this.mCamera.localPosition = camLocalPos;

		const float cameraLerpTime = 4.0f;
		float lerpLeft = cameraLerpTime;

		// Runs alongside this one. After 1.5 seconds it opens the death screen and allows a
		// restart, while the camera is still moving.
		StartCoroutine("DoGameOverCameraSequence");

		// Keeps running until both the speed has decayed (squared magnitude ≤ 0.01) and the
		// 4-second swing has finished.
		while (this.mDesiredVelocity.sqrMagnitude > 0.01f || lerpLeft > 0.0f)
		{
			yield return new WaitForEndOfFrame();

			lerpLeft -= Time.deltaTime;
			// SmoothStep eases the swing in and out. At the 2-second mark it is exactly halfway.
			float pct = Mathf.Min((cameraLerpTime - lerpLeft) / cameraLerpTime, 1.0f);
			pct = Mathf.SmoothStep(0.0f, 1.0f, pct);

			camPivot.transform.rotation = Quaternion.Slerp(startRot, targetRot, pct);
			// Each frame keeps (1 − dt) of the velocity, about 1.7% lost per frame at 60 fps, so
			// the ship slows roughly exponentially.
			this.mDesiredVelocity = this.mDesiredVelocity * (1.0f - Time.deltaTime);
		}

		this.mDesiredVelocity = Vector3.zero;
	}

	/// <summary>
	/// The 0.1-second delay lets a shield started by the same collision set inShieldCoroutine
	/// first, so a shielded hit keeps the multiplier.
	/// </summary>
	private IEnumerator DetermineHitMultiplier()
	{
		yield return new WaitForSeconds(0.1f);

		//A shield saves the multiplier
		if (!this.inShieldCoroutine)
		{
			// Dead players lose the multiplier without the HUD warning, since the game-over screen
			// is taking over.
			this.ResetMultiplier(!this.bDead);
		}
	}

	/// <summary>
	/// Handles building contact from the controller. Side hits glance off with part of the velocity
	/// reflected. Head-on or repeated hits check for a building straight ahead and either use a
	/// shield or kill the ship. Stats, sounds, shake and sparks are throttled to one per 0.1
	/// seconds.
	/// </summary>
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		//Surfaces within 40 degrees of straight up count as floor
		float floorCos = Mathf.Cos(40.0f * Mathf.Deg2Rad);
		// cos 40° is about 0.766. Normals tilted within 40° of vertical are floors and are
		// ignored, so landing on a roof is not a collision.
		bool isFloor = Vector3.Dot(hit.normal, Vector3.up) > floorCos;

		// Building hits in the first 10 units are ignored, as are hits while dead or entering a
		// portal.
		if (!isFloor && !this.Dead() && !this.enteringPortal && hit.gameObject != null &&
		    hit.gameObject.CompareTag(WorldSpawnManager.TAG_BUILDINGS) && this.roundStats.distance > 10)
		{
			// Hits within 0.1 seconds of the last one are treated as the same glance for feedback.
			bool recentGlance = Time.time - this.mLastGlanceTime < 0.1f;

			// Hit direction from the capsule center, flattened to the ground plane. Its angle to
			// the velocity decides head-on versus glancing.
			Vector3 center = myT.position + myT.rotation * this.character.center;
			Vector3 hitDir = hit.point - center;
			hitDir.y = 0.0f;
			hitDir.Normalize();

			bool crashed = false;
			const float HEAD_ON_DOT = 0.75f;
			float headOnDot = Vector3.Dot(hitDir, this.mDesiredVelocity.normalized);
			// A dot product above 0.75 is within about 41° of straight ahead. Three hits in quick
			// succession push stuckFactor past 0.2, which also sends the hit through the crash
			// check.
			if (headOnDot > HEAD_ON_DOT || this.stuckFactor > 0.2f)
			{
				int layerMask = 1 << GameState.LAYER_BUILDINGS;
				Vector3 halfHeight = new Vector3(0.0f, this.character.height * 0.5f, 0.0f);
				// Rays start 2 units behind the ship along x and reach 8 units forward, at the
				// base and at mid-height. A crash needs an actual building in front.
				Vector3 rayStart = myT.position + new Vector3(-2.0f, 0.0f, 0.0f);
				RaycastHit rayHit;

				//Only crash if there really is a building straight ahead
				if (Physics.Raycast(rayStart, myT.forward, out rayHit, 8.0f, layerMask) ||
				    Physics.Raycast(rayStart + halfHeight, myT.forward, out rayHit, 8.0f, layerMask))
				{
					// Debug no-death mode and an active shield sequence both skip crashing. The
					// hit then falls through to the glance handling below.
					if (!this.bNoDeath && !this.inShieldCoroutine)
					{
						if (this.NumShieldPowerups > 0)
						{
							StartCoroutine(DoShieldEvent());
						}
						else
						{
							string deathMethod = null;
							if (hit.gameObject != null)
							{
								// When the spawn definition has a name, it is used as the cause of
								// death shown on the game-over screen.
								SpawnObjectInfo spawnInfo = GameState.Instance().spawnManager.GetSpawnableDefFromObj(hit.gameObject);
								if (spawnInfo != null && spawnInfo.name != null)
								{
									deathMethod = spawnInfo.name;
								}
							}

							this.Die(deathMethod);
							crashed = true;

							if (this.Sound_Crashed != null)
							{
								this.MusicGenerator().PlayOneShotFX(this.Sound_Crashed, Camera.main.GetComponent<AudioSource>());
							}

							// Flashes the screen white, fading over 1.5 seconds.
							RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0.0f, 0.0f, 1.5f, null);
						}
					}
				}
			}

			Vector3 velocityBeforeHit = this.mDesiredVelocity;
			if (!crashed)
			{
				//Glance off the wall
				Vector3 reflected = Vector3.Reflect(this.mDesiredVelocity, -hitDir);
				// Only 20% of the mirrored velocity is blended in. Hitting a wall at an angle
				// keeps most of the speed and turns it slightly away.
				const float REFLECT_BLEND = 0.2f;
				this.mDesiredVelocity = reflected * REFLECT_BLEND + this.mDesiredVelocity * (1.0f - REFLECT_BLEND);

				// A glance cannot launch the ship upward faster than a jump pickup would.
				if (this.mDesiredVelocity.y > this.mPowerupJumpImpulse)
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log("Clamping vertical impusle");
					}

					this.mDesiredVelocity.y = this.mPowerupJumpImpulse;
				}
			}

			// Added on every hit, including crashes and debounced glances.
			this.stuckFactor += 0.1f;

			if (!recentGlance && !this.inShieldCoroutine)
			{
				this.mLastGlanceTime = Time.time;
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Collisions);

				if (!this.Dead() && this.Sound_ScrapeBuilding != null)
				{
					this.MusicGenerator().PlayOneShotFX(this.Sound_ScrapeBuilding, Camera.main.GetComponent<AudioSource>());
				}

				if (!this.bDead)
				{
					GameEventStateManager.Instance().ExecuteEvent("CameraShakes.GlanceObstacle", this.scriptComponent);
				}
				else
				{
					GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Crash", this.scriptComponent);
				}

				// Losing more than 20% of forward speed on a glance is reported to the sun
				// controller.
				if (this.mDesiredVelocity.x < velocityBeforeHit.x * 0.8f)
				{
					GameState.Instance().sunPivot.GlancedBuilding();
				}

				if (this.mParticlePrefab != null)
				{
					GameObject sparks = Instantiate(this.mParticlePrefab.gameObject, hit.point, Quaternion.LookRotation(-hitDir)) as GameObject;
					sparks.transform.parent = this.transform;
					Destroy(sparks, 4.0f);
				}

				// Checked after a delay so a shield triggered by this same hit can protect the
				// multiplier.
				StartCoroutine(DetermineHitMultiplier());
			}
		}
	}

	/// <summary>
	/// Region warp. It stops and hides the ship and disables collisions, pulls the camera back,
	/// fades to white and moves the player through the spawn manager. It then swings the camera
	/// around the new position, slides it back behind the ship and restores speed. While
	/// inWarpCoroutine is set, Update and physics stay out of the way.
	/// </summary>
	private IEnumerator DoRegionWarp()
	{
		this.inWarpCoroutine = true;
		this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.WarpsUsed);

		this.mDesiredVelocity = Vector3.zero;
		// Collisions are off for the whole warp, so nothing the hidden ship overlaps can hit it.
		this.character.detectCollisions = false;
		this.SetVisible(false);

		// The camera's local pose is saved to restore its follow offset once the warp is done.
		Vector3 localPos = this.mCamera.localPosition;
		Quaternion localRot = this.mCamera.localRotation;

		//Pull the camera up and back while it turns towards the ship
		Vector3 startPos = this.mCamera.position;
		// The camera moves 20 up and 50 back from the ship's facing while it keeps turning toward
		// the ship.
		Vector3 targetPos = this.mCamera.position + Vector3.up * 20.0f - myT.forward * 50.0f;
		Quaternion startRot = this.mCamera.rotation;
		Vector3 shipPos = myT.position;

		// Progress advances by real frame time, so this pull-back lasts about one second.
		float lerp = 0.0f;
		if (!GameState.IsVRMode())
		{
			while (lerp < 1.0f)
			{
				this.mCamera.LookAt(myT);
				Quaternion targetRot = this.mCamera.rotation;

				this.mCamera.rotation = Quaternion.Slerp(startRot, targetRot, lerp);
				this.mCamera.position = Vector3.Lerp(startPos, targetPos, lerp);

				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime;
			}
		}
		else
		{
			yield return new WaitForSeconds(1.0f);
		}

		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1.0f, 1.0f, 1.0f, null);
		// Puts the ship back where the warp started before the spawn manager moves it.
		myT.position = shipPos;

		yield return new WaitForSeconds(1.0f);

		GameState.Instance().SpawnManager().WarpPlayerThroughRegion();

		if (this.mWarpPortalPrefab != null)
		{
			// A purely visual portal at the arrival point, with its collider disabled so it cannot
			// trigger another portal, removed after 5 seconds.
			GameObject portal = Instantiate(this.mWarpPortalPrefab, this.transform.position, Quaternion.identity) as GameObject;
			portal.GetComponent<Collider>().enabled = false;
			Destroy(portal, 5.0f);
		}

		//Swing the camera around the ship at its new position
		shipPos = this.transform.position;
		lerp = 0.0f;

		// A temporary pivot at the arrival point. Rotating it swings the parented camera around
		// the ship.
		GameObject dummy = new GameObject();
		dummy.transform.position = shipPos;
		this.mCamera.parent = dummy.transform;

		startRot = dummy.transform.rotation;
		// Swing target: 30° around the vertical axis, then tilted 10°.
		Quaternion dummyTargetRot = dummy.transform.rotation * Quaternion.AngleAxis(30.0f, Vector3.up) * Quaternion.AngleAxis(10.0f, Vector3.right);

		if (!GameState.IsVRMode())
		{
			while (lerp < 1.0f)
			{
				// Holds the ship in place during the swing, since nothing else moves it while
				// inWarpCoroutine is set.
				this.transform.position = shipPos;

				float pct = Mathf.SmoothStep(0.0f, 1.0f, lerp);
				dummy.transform.rotation = Quaternion.Slerp(startRot, dummyTargetRot, pct);

				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime;
			}
		}
		else
		{
			yield return new WaitForSeconds(1.0f);
		}

		yield return new WaitForSeconds(0.5f);

		float transitionTime = GameState.IsVRMode() ? 0.01f : 1.0f;
		StartCoroutine(DoCameraSlideToPlayer(transitionTime));

		// The camera's saved local offset and rotation are restored while the slide begins.
		this.mCamera.localRotation = localRot;
		this.mCamera.localPosition = localPos;

		// The ship leaves the warp at the current max speed rather than from rest.
		this.mDesiredVelocity.x = this.CurrentMaxSpeed();
		this.character.detectCollisions = true;
		this.SetVisible(true);

		// Cleared before the pivot cleanup below, so normal control resumes as soon as the slide
		// has been handed off.
		this.inWarpCoroutine = false;

		// The swing's pivot goes once the camera has left it
		while (this.mCamera.parent == dummy.transform)
		{
			yield return null;
		}
		// The slide re-parents the camera to the follow root when it finishes, which ends the wait
		// above. The pivot is then destroyed without taking the camera with it.
		Destroy(dummy);
	}

	/// <summary>
	/// Shield save. It spends one shield, hides the ship and pulls the camera away. It then
	/// searches upward for a height clear of buildings, teleports the ship there, carries the
	/// camera up, and relaunches at full speed with a small upward push.
	/// </summary>
	private IEnumerator DoShieldEvent()
	{
		this.MusicGenerator().PlayOneShotFX(this.Sound_UseShield, Camera.main.GetComponent<AudioSource>());
		this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.ShieldsUsed);

		// Set before the crash checks can run again. This blocks repeat deaths, keeps the
		// multiplier, and freezes Update and physics.
		this.inShieldCoroutine = true;
		this.mDesiredVelocity = Vector3.zero;
		this.character.detectCollisions = false;

		// Using the last shield hides the shield icon. The HUD counter updates either way.
		this.roundStats.numShieldPowerups--;
		if (this.roundStats.numShieldPowerups == 0)
		{
			this.DisableShieldPowerup(true);
		}

		this.UpdateHUD_Shields();
		this.SetVisible(false);

		// Portal effect at the crash point, destroyed after 5 seconds.
		Destroy(Instantiate(this.mShieldPortalPrefab, this.transform.position, this.transform.rotation), 5.0f);

		Vector3 shipPos = this.transform.position;
		// Detached so the camera can fly freely while the ship is held still.
		this.mCamera.parent = null;
		Transform cameraT = this.mCamera;

		//Pull the camera away while it keeps watching the ship
		Vector3 offset = Vector3.left * 30.0f + Vector3.up * 37.0f + Vector3.forward * 50.0f;
		Vector3 startPos = cameraT.position;
		// Target is 30 units along negative x, 37 up and 50 along positive z from the camera's
		// current position.
		Vector3 targetPos = cameraT.position + offset;

		const float minSpawnAboveHeight = 30.0f;
		const float cameraLerpTimeOne = 1.5f;

		// Progress advances by dt / 1.5, so the pull-back takes 1.5 seconds.
		float lerp = 0.0f;
		if (!GameState.IsVRMode())
		{
			while (lerp < 1.0f)
			{
				// The ship is pinned every frame because nothing else stops the controller from
				// moving it during the sequence.
				this.transform.position = shipPos;
				cameraT.position = Vector3.Lerp(startPos, targetPos, lerp);
				cameraT.LookAt(shipPos);

				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime / cameraLerpTimeOne;
			}
		}
		else
		{
			cameraT.position = cameraT.position + new Vector3(-50.0f, 40.0f, 0.0f);
			cameraT.rotation = this.transform.rotation;
			yield return new WaitForSeconds(1.0f);
		}

		yield return new WaitForSeconds(0.25f);
		// Snaps to the exact end point, since the loop can end short of it.
		cameraT.position = targetPos;
		yield return new WaitForEndOfFrame();

		//Look for a spot above the ship that is clear of buildings
		bool isValidLocation = false;
		Vector3 testPosition = this.transform.position;
		int layerMask = 1 << GameState.LAYER_BUILDINGS;
		float testHeight = minSpawnAboveHeight;
		Ray ray = new Ray();

		// Each failed test raises the next step by another 30, so the tested heights are 30, 90,
		// 180, 300 and so on above the crash point.
		while (!isValidLocation)
		{
			testPosition += Vector3.up * testHeight;
			ray.origin = testPosition;
			ray.direction = this.transform.forward;

			// A height is free if no building lies from 25 behind to 225 ahead along the ship's
			// facing, and a 30-radius sphere cast forward hits nothing on any layer.
			if (Physics.Linecast(testPosition - this.transform.forward * 25.0f, testPosition + this.transform.forward * 225.0f, layerMask) ||
			    Physics.SphereCast(ray, 30.0f))
			{
				testHeight += minSpawnAboveHeight;
			}
			else
			{
				isValidLocation = true;
			}
		}

		Vector3 moveStart = shipPos;
		shipPos = testPosition;
		// The ship is placed at the clear height while still hidden.
		this.transform.position = shipPos;

		Destroy(Instantiate(this.mShieldPortalPrefab, this.transform.position, this.transform.rotation), 5.0f);

		//Carry the camera up to the new position
		const float moveUpTime = 2.0f;
		GameObject camRoot = new GameObject();
		camRoot.transform.position = moveStart;
		// The temporary camera pivot destroys itself 4 seconds later. By then the camera has been
		// unparented below, one second after the lift ends.
		Destroy(camRoot, moveUpTime + 2.0f);
		cameraT.parent = camRoot.transform;

		startPos = moveStart;
		targetPos = shipPos;
		Quaternion startRot = camRoot.transform.rotation;
		// While rising, the pivot turns the camera 90° around the vertical axis and tilts it 30°.
		Quaternion targetRot = startRot * Quaternion.AngleAxis(-90.0f, Vector3.up) * Quaternion.AngleAxis(30.0f, Vector3.right);

		const float timeTotal = 1.0f;
		float time = timeTotal;
		if (!GameState.IsVRMode())
		{
			while (time > 0.0f)
			{
				time -= Time.deltaTime;
				float pct = (timeTotal - time) / timeTotal;
				pct = Mathf.SmoothStep(0.0f, 1.0f, pct);

				camRoot.transform.rotation = Quaternion.Slerp(startRot, targetRot, pct);
				camRoot.transform.position = Vector3.Lerp(startPos, targetPos, pct);

				yield return new WaitForEndOfFrame();
			}
		}
		else
		{
			// VR skips the animated lift and places the camera 50 units behind the new position,
			// facing the ship's direction.
			cameraT.position = targetPos + new Vector3(-50.0f, 0.0f, 0.0f);
			cameraT.rotation = this.transform.rotation;
		}

		yield return new WaitForSeconds(1.0f);

		cameraT.parent = null;

		// The slide back to the follow root is shorter than the warp's (0.75 seconds), and nearly
		// instant in VR.
		float transitionTime = GameState.IsVRMode() ? 0.01f : 0.75f;
		StartCoroutine(DoCameraSlideToPlayer(transitionTime));

		this.character.detectCollisions = true;
		this.mDesiredVelocity.x = this.CurrentMaxSpeed();
		// Relaunches with a climb speed of 10% of the forward speed. At 300 forward that is 30
		// upward.
		this.mDesiredVelocity.y = this.mDesiredVelocity.x * 0.1f;
		this.SetVisible(true);

		// Cleared only at the very end, so the whole sequence counts as a shield event for crash
		// checks, scoring and the multiplier.
		this.inShieldCoroutine = false;
	}

    /// <summary>
    /// Saves the all-time and daily bests for the current world and posts the run's points to the
    /// platform stat. It returns true only when the score beats the stored all-time best, so a tie
    /// is not a new high score. Worlds without leaderboards save nothing and return false.
    /// </summary>
    private bool SetHighscoreIfNecessary(long score)
    {
        bool ret = false;

		if (!GameState.Instance().currentMasterWorldInfo.hasLeaderboards)
		{
			// Public portal worlds can not contribute to leaderboards
			return false;
		}

		string highscoreKey = null;
		string dailyKey = null;
		if (GameState.Instance().GetSaveKeysForLevel(GameState.Instance().currentMasterWorldInfo, out highscoreKey, out dailyKey))
		{
			// High score for current world
			long highscore = SaveGame.GetLong(highscoreKey);
            ret = score > highscore;
			// Keeps the larger of the two, so the stored best never goes down.
			SaveGame.SetLong(highscoreKey, score > highscore ? score : highscore);
			
			// Daily score for current world
			highscore = 0L;
			// When the daily record is dirty, the stored value is treated as 0, so this run's
			// score becomes the new daily best.
			bool highscoreDirty = SaveGame.DailyHighscoreIsDirty();
			if (! highscoreDirty)
			{
				highscore = SaveGame.GetLong(dailyKey);
			}
			
			// Current daily high score
            SaveGame.SetLong(dailyKey, score > highscore ? score : highscore);

            // The platform stat takes an int, so larger scores are capped at Int32.MaxValue.
            int postableScore = (int)Math.Min(Int32.MaxValue, score);
			Platform.SetStat("POINTS_RUN", postableScore, true);
			SaveGame.RecordDateInfo();
        }

        return ret;
    }
	
	/// <summary>
	/// Time of the last counted glance, used to throttle collision feedback to one per 0.1 seconds.
	/// </summary>
	private float mLastGlanceTime = 0.0f;
    /// <summary>
    /// Set on the first analog-looking input, so the analytics event is sent only once per player
    /// instance.
    /// </summary>
    private bool usedGamepad = false;
    private string sPlayerMessage = null;
    /// <summary>
    /// Priority of the message now showing. A new message needs at least this priority to replace
    /// it, and -1 means the slot is free.
    /// </summary>
    private int nPlayerMessagePriority = 0;

    /// <summary>
    /// Time before which the action key is ignored. SetPaused sets it when the pause ends.
    /// </summary>
    private float actionDebounce = 0f;

	[NonSerialized]
	public Ray mRayToSun;
	
	/// <summary>
	/// Stops and hides the ship and stops racing. Setting enteringPortal makes
	/// InShieldOrPortalEvent true, freezing Update and physics until the portal transition takes
	/// over.
	/// </summary>
	public void NotifyEnteringPortal()
	{
        StatsLogic().UpdateStat(Stats(), PlayerStatType.UserPortalsUsed);
		this.mDesiredVelocity = Vector3.zero;
		bRacing = false;
		this.SetVisible(false);
		this.enteringPortal = true;
	}

	public bool ReadyToRestart()
	{
		return this.bReadyToRestart;
	}
	
	public bool Dead()
	{
		return this.bDead;
	}
	
	/// <summary>
	/// StartRound does not reset this, so it stays set once a portal has been entered.
	/// </summary>
	private bool enteringPortal = false;
	/// <summary>
	/// False from EndRound until DoGameOverCameraSequence opens the death screen.
	/// </summary>
	public bool bReadyToRestart = false;
    /// <summary>
    /// Set by Die, NotifySunWentDown and EndRoundCommon, and cleared only by StartRound.
    /// </summary>
    private bool bDead = false;
	
	/// <summary>
	/// Dead players can grab nothing. Boosts and coins are always allowed. Jumps and shields are
	/// capped at 1, 2 or 3 by the ability tiers, and the upgraded tier gives 3 on its own.
	/// </summary>
	public bool CanGrabPowerup(Powerup.PowerupType type)
	{
		if (this.Dead())
		{
			return false;
		}
		
		switch (type)
		{
		case Powerup.PowerupType.PT_Boost:
			return true;
			
		case Powerup.PowerupType.PT_Coin:
			return true;
			
		case Powerup.PowerupType.PT_Jump:
            {
			    int maxJumpPowerups = 1;
			
                if (this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_JumpMaster))
			    {
				    maxJumpPowerups = 2;
			    }
                if (this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_JumpMaster2))
                {
                    maxJumpPowerups = 3;
                }
			
				return (NumJumpPowerups < maxJumpPowerups);
            }
		
		case Powerup.PowerupType.PT_Shield:
            {
                int maxShieldPowerUps = 1;
                if (this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_ShieldMaster))
                {
                    maxShieldPowerUps = 2;
                }
                if (this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_ShieldMaster2))
                {
                    maxShieldPowerUps = 3;
                }

				return (NumShieldPowerups < maxShieldPowerUps);
            }
		
		}
		
		// Pickup types without their own case are always allowed.
		return true;
	}
	
	/// <summary>
	/// Applies one pickup's effect, then plays its touch sound and the alternating grab sound. A
	/// boost sets the timer, speed target, camera FOV, music and a brief sky tint. Coins add points
	/// and build the combo toward the multiplier. Pain slows the ship and cuts the multiplier.
	/// Jumps and shields add to their counts, and a region warp starts DoRegionWarp.
	/// </summary>
	public void NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip touchSound)
	{
		float scoreScale = 1.0f;

		if (type == Powerup.PowerupType.PT_Boost)
		{
			//Boost
			this.mPowerupBoostTimeLeft = this.mPowerupBoostTime;

			// The field of view widens by 10° over 0.4 seconds. EndBooster brings it back over
			// 1.75 seconds.
			LerpCameraFov(mCameraDefaultFOV + 10, 0.4f);

			GameEventStateManager.Instance().ExecuteEvent("CameraShakes.SpeedBoost", this.scriptComponent);
				
			// DoPhysics leaves this target alone while the boost timer runs, and the cap climbs
			// toward it at 200 units/s².
			this.maxSpeedTarget = this.playerDef.maxSpeed * this.mPowerupBoostMaxSpeedScale;

			// The explanatory message is shown only until five boosts have been collected in
			// total.
			if (this.StatsLogic().GetStat(this.Stats(), PlayerStatType.SpeedBoosts_Collected, true) < 5) 
			{
				SetPlayerMessage("Daylight Extended!", 2.0f, 0, true);
			}

			GameState.Instance().sunPivot.GotSpeedBoost();

            this.mMusicGenerator.PlayerStartedSpeedPowerup();
			
			//Stats
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.SpeedBoosts_Collected);
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.SpeedBoostsCollected_Region);
            this.roundStats.currentRegionSpeedBoostsCollected++;
			if (this.IsInAir())
			{
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.SpeedBoostsCollected_InAir);
            }

            // Make sky blue-ish
            LightOverride speedLight = new LightOverride();
            // The sky is tinted toward blue at a weight of 0.03. It fades in over half a second,
            // holds for 5 seconds and fades out over one second.
            speedLight.mBlendInTime = 0.5f;
            speedLight.mBlendOutTime = 1.0f;
            speedLight.mDuration = 5;
            speedLight.mBlendWeight = 0.03f;
            speedLight.mOverrideSkyColor = true;
            speedLight.mSkyColor = new ColorSerialized(0, 0, 255, 255);

            GameState.Instance().sunPivot.AddColorOverride(speedLight);
		}

		if (type == Powerup.PowerupType.PT_Jump)
		{
			if (this.mJumpPowerupMesh != null)
			{
				this.mJumpPowerupMesh.enabled = true;
			}

			// This adds without checking the limit. CanGrabPowerup is the check that enforces the
			// cap.
			this.NumJumpPowerups++;
			
			// Dismiss any jump hint message if the onscreen button has appeared
			if (this.hudObj != null && this.hudObj.ShowJumpButton())
			{
				this.SetPlayerMessage(null);
			}
			else if (this.hudObj != null && !this.hudObj.ShowJumpButton())
			{
				HintManager.TryHint(HintType.Jump);
			}

            this.UpdateHUD_Jumps();
		}
		
		if (type == Powerup.PowerupType.PT_Coin)
		{
			const float triComboScale = 1.0f / 12.0f;
			// The combo count is read before it is incremented below, so the first coin of a combo
			// plays at normal pitch. At a count of 3 the pitch is 1.25.
			float comboPct = roundStats.triComboCount * triComboScale;
			
			scoreScale = 1.0f + comboPct;
			
			int addScore = 100;
			// Goes through GiveExtraPoints, so the coin's 100 points are multiplied.
			this.GiveExtraPoints(addScore);
						
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.CoinsCollected);
            roundStats.trisCollected++;
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.CoinsCollected_Region);
			roundStats.trisCollectedThisRegion++;

			if (this.IsInAir())
			{
				roundStats.trisCollectedInAir++;
				this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.CoinsCollected_InAir);
			}

            int countMax = Player.TRI_COMBO_COUNT_MAX;
            
            if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.Feature_Multiplier))
            {
                // Always increment, and check for goal
                roundStats.triComboCount++;
                this.hudObj.AddTriComboPip();

                // Reaching the combo length (5 by default) raises the multiplier and resets the
                // count.
                if (roundStats.triComboCount == countMax)
                {
                    this.LevelUpMultiplier();
                }
            }
		}

		if (type == Powerup.PowerupType.PT_Pain)
		{
            // A pain object keeps only a quarter of the velocity, vertical included.
            this.mDesiredVelocity = this.mDesiredVelocity * 0.25f;

			GameState.Instance().sunPivot.HitPainPowerup();

			StartCoroutine(DoPainEffect());
            GameEventStateManager.Instance().ExecuteEvent("HitPainObject", this.scriptComponent);
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Collisions);

            // Counted as a collision, and the multiplier drop shows the HUD warning.
            this.ResetMultiplier();
		}


        if (type == Powerup.PowerupType.PT_Shield)
        {
            this.NumShieldPowerups++;
            if (this.mShieldPowerupMesh != null)
            {
                this.mShieldPowerupMesh.enabled = true;
            }

            this.UpdateHUD_Shields();
        }

        if (type == Powerup.PowerupType.PT_RegionWarp)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Doing region warp");
            }

            // The time is recorded so the random spawner can space out warp pickups.
            Powerup_RandomSpawner.lastTimeUsedRegionWarp = Time.time;
            StartCoroutine(DoRegionWarp());
        }

        if (touchSound != null)
        {
            // Coins that carry a combo pitch play through the player's own audio source, so
            // changing its pitch does not affect other sounds on the camera.
            if (scoreScale == 1.0f)
            {
                // We use a shot instead of touchSound.PlayOneShot to play the sound to get control of
                // it's life time. This allows us to establish a cache where this method is called so often
                // that the instantiation and allocation of the AudioClip objects can negatively impact performance.
                this.mMusicGenerator.PlayOneShotFX(touchSound, Camera.main.GetComponent<AudioSource>());
            }
            else
            {
                this.mCoinAudioSource.pitch = scoreScale;
                this.mMusicGenerator.PlayOneShotFX(touchSound, this.mCoinAudioSource);
            }
        }

        // Play whizzing sound
        this.mPowerupGrabSoundIdx = 1 - this.mPowerupGrabSoundIdx;
        // The two whoosh clips alternate on every pickup, starting with the second clip.
        AudioClip whizzSound = (this.mPowerupGrabSoundIdx == 0) ? this.mPowerupGrabSound1 : this.mPowerupGrabSound2;
        if (whizzSound != null)
        {
            this.mMusicGenerator.PlayOneShotFX(whizzSound, Camera.main.GetComponent<AudioSource>());
        }
	}

	/// <summary>
	/// Spawns the magnet effect parented to the ship so it moves with it, and destroys it after
	/// 0.75 seconds.
	/// </summary>
	public void TriggerMagnetEffect()
	{
        GameObject newMagFX = Instantiate(this.mMagnetFXPrefab, this.mShipPivot.transform.position, base.transform.rotation) as GameObject;
		newMagFX.transform.parent = this.transform;
		Destroy(newMagFX, 0.75f);
	}

	public bool IsInAir()
	{
		return this.isInAir;
	}

	private void ResetMultiplier(bool flashHud = true)
	{
        // Drops the multiplier by 5, but never below the unlocked starting multiplier. With a
        // start of 2, a multiplier of 8 becomes 3 and a multiplier of 4 becomes 2.
        roundStats.multiplier = Mathf.Max(roundStats.multiplier - 5, this.GetStartMultiplier());

        if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.Feature_Multiplier))
        {
            roundStats.triComboCount = 0;
            this.hudObj.ResetTriComboCount();

            if (flashHud)
            {
                this.SetPlayerMessage("MULTIPLIER REDUCED!", 3.0f, 5, true);
                NGUIManager.ActivateCodeEvent("Multiplier_Downgrade");
            }

            // Without the multiplier feature the lowered value is stored but the HUD is not
            // refreshed.
            this.UpdateMultiplierHud();
        }
	}

    private void UpdateMultiplierHud()
    {
        this.hudObj.multiplierLabel.text = roundStats.multiplier.ToString("n0");
    }

	/// <summary>
	/// Called when the combo fills. It resets the combo, raises the multiplier by one, and records
	/// a new round maximum in the stats when this is the highest value yet.
	/// </summary>
	private void LevelUpMultiplier()
	{
        roundStats.triComboCount = 0;
	
        roundStats.multiplier++;

        if (roundStats.multiplier > roundStats.currentRoundMaxMultiplier)
        {
            roundStats.currentRoundMaxMultiplier = roundStats.multiplier;
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.MultiplierReached);
        }

        this.UpdateMultiplierHud();

        NGUIManager.ActivateCodeEvent("Multiplier_Levelup");
        this.mMusicGenerator.PlayOneShotFX(this.mTriLevelupSound, Camera.main.GetComponent<AudioSource>());
	}
	
	IEnumerator DoPainEffect()
	{
        // The current field of view is captured first, so the effect narrows by 5° over 0.1
        // seconds and then returns to the same value.
        float currentFOV = this.mCamera.GetComponent<Camera>().fieldOfView;
		
		LerpCameraFov(currentFOV - 5.0f, 0.1f);
		
		yield return new WaitForSeconds(0.5f);
		
		LerpCameraFov(currentFOV, 0.5f);
	}
	
	/// <summary>
	/// Awards flat points. The extra-points total records points × multiplier, and AddPoints
	/// applies the multiplier and score bonus again for the score. With 100 points, a multiplier of
	/// 3 and a score bonus of 1, extra points and score each gain 300.
	/// </summary>
	private void GiveExtraPoints(int points)
	{
		float multiplier = roundStats.multiplier;
		int extraPoints = (int)(points * multiplier);

        roundStats.extraPoints += extraPoints;
		this.AddPoints(points);

        // The HUD popup shows the multiplied points times the profile's score bonus.
        this.hudObj.AddPoints((int)(extraPoints * this.StatsLogic().GetScoreMultiplier(this.Stats())));
	}
	
	/// <summary>
	/// Every score increase passes through here. Points are scaled by the score bonus and the round
	/// multiplier, and fractions build up in pointRemainder until at least one whole point can be
	/// banked.
	/// </summary>
	private void AddPoints(float points)
	{
        float pointsUnscaled = points * this.StatsLogic().GetScoreMultiplier(this.Stats()) * roundStats.multiplier;
        roundStats.pointRemainder += pointsUnscaled;

        // The remainder must be strictly above 1. Exactly 1.0 waits for the next call.
        if (roundStats.pointRemainder > 1.0f)
        {
            int score = (int)roundStats.pointRemainder;

            // Since score is the whole part of the remainder, the remainder modulo score is its
            // fraction. For example, 3.7 banks 3 and keeps 0.7.
            roundStats.pointRemainder = roundStats.pointRemainder % score;
            roundStats.score += score;
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Score, score);
            roundStats.currentRegionScore += score;
            this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Score_Region, score);

            // Also tracks the no-attachments score stat when the profile has no attachments
            // equipped.
            if (!this.StatsLogic().PlayerHasAttachments(this.Stats()))
            {
                this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.Score_NoAttachments, score);
            }
        }
	}
	
	private void EnabledBoosters(bool bEnabled)
	{
		foreach (MeshRenderer m in this.mBoosterTrailPlanes)
		{
			m.enabled = bEnabled;
		}
	}

	/// <summary>
	/// Returns the speed target to the base max and winds down the boost music. The field of view
	/// is restored only if the ship is alive, so the death zoom is not overridden.
	/// </summary>
	private void EndBooster()
	{
		this.maxSpeedTarget = playerDef.maxSpeed;
		if(bDead == false)
		LerpCameraFov(this.mCameraDefaultFOV, 1.75f);
		
		if (this.mMusicGenerator)
        {
            this.mMusicGenerator.PlayerEndingSpeedPowerup();
        }
	}

    /// <summary>
    /// With visualsOnly true only the icon is hidden. False also zeroes the count.
    /// </summary>
    private void DisableJumpPowerup(bool visualsOnly)
    {
        if (!visualsOnly)
        {
            this.NumJumpPowerups = 0;
        }
        this.mJumpPowerupMesh.enabled = false;
    }

    private void DisableShieldPowerup(bool visualsOnly)
    {
        if (!visualsOnly)
        {
            this.NumShieldPowerups = 0;
        }
        this.mShieldPowerupMesh.enabled = false;
    }
	
    /// <summary>
    /// Uses one jump pickup. The vertical velocity is replaced with the jump impulse, not added to,
    /// so a jump during a fall gives the same climb. A jump made while airborne is counted as a
    /// double jump.
    /// </summary>
    public void DoJump()
    {
        // Jumps are refused while the shield or warp sequence controls the ship.
        if (this.inWarpCoroutine || this.inShieldCoroutine)
        {
            return;
        }

        if (this.NumJumpPowerups <= 0)
            return;
		
		if (this.IsInAir())
		{
			this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.DoubleJumps);
		}
		
        this.mDesiredVelocity.y = this.mPowerupJumpImpulse;
        this.NumJumpPowerups--;

        // The jump icon is hidden when the last pickup is used.
        if (this.NumJumpPowerups == 0)
        {
            this.DisableJumpPowerup(true);
        }

        if (this.Sound_Jumped != null)
        {
            this.MusicGenerator().PlayOneShotFX(this.Sound_Jumped, Camera.main.GetComponent<AudioSource>());
        }
		
		this.mMusicGenerator.PlayerJumped();

        Analytics.TrackEvent("Gameplay", "Used_Jump");

        this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.JumpPowerupsUsed);

        GameEventStateManager.Instance().ExecuteEvent("DoJump", this.scriptComponent);

        this.UpdateHUD_Jumps();
    }
	
	/// <summary>
	/// Only one FOV lerp runs at a time. Starting a new one stops the previous one by name, so the
	/// new lerp starts from wherever the view currently is.
	/// </summary>
	private void LerpCameraFov(float endVal, float lerpTime)
	{
		StopCoroutine("LerpCameraFOVInternal");
		
		LerpParms parms = new LerpParms();
		parms.endVal = endVal;
		parms.lerpTime = lerpTime;
		
		// Started by string with one argument object, which is why the parameters travel in a
		// LerpParms instance.
		StartCoroutine("LerpCameraFOVInternal", parms);
	}

    public class LerpParms
    {
        public float endVal;
        public float lerpTime;
    }

	/// <summary>
	/// Linear lerp from the view at the moment it starts to the end value, updated at end of frame.
	/// The last step lands exactly on the end value.
	/// </summary>
	private IEnumerator LerpCameraFOVInternal(LerpParms parms)
	{
		float startVal = Camera.main.fieldOfView;

		float timeLeft = parms.lerpTime;
		while (timeLeft > 0.0f)
		{
			// The remaining time is clamped at zero, so the final progress is exactly 1.
			timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0.0f);
			float pct = (parms.lerpTime - timeLeft) / parms.lerpTime;

			float val = Mathf.Lerp(startVal, parms.endVal, pct);
			Camera.main.fieldOfView = val;

			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// After 1.5 seconds it opens the death screen and sets bReadyToRestart, re-enabling restart
	/// input that EndRound switched off.
	/// </summary>
	private IEnumerator DoGameOverCameraSequence()
	{
		yield return new WaitForSeconds(1.5f);

        // Enable touch of main menu/restart
        NGUIManager.ActivateCodeEvent("DeathScreen_Activate");
        this.bReadyToRestart = true;
	}
	
	/// <summary>
	/// Opening of each round. Physics pins the ship at hover height while bDoingIntro is set. The
	/// sequence waits until the ship is 10 units ahead of the camera, slides the camera onto the
	/// follow root while untwisting the ship, then hands control to normal racing.
	/// </summary>
	private IEnumerator DoIntroSequence()
	{
		this.bDoingIntro = true;
		
        // wait until the player isn't overlapping the camera
		Transform cameraT = this.mCamera;
        // Until then the camera is still at its start pose, and the ship would fly through it.
        while (transform.position.x - mCamera.position.x < 10)
        {
            yield return null;
        }

        GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Small", this.scriptComponent);

        float transitionTime = 1.0f;
		// Worlds that skip the intro, and VR, get an almost instant camera handoff.
		if (GameState.Instance().worldDef.skipIntro || GameState.IsVRMode())
		{
			transitionTime = 0.01f;
		}
		
        StartCoroutine(DoCameraSlideToPlayer(transitionTime));

		float timeLeft = transitionTime;
		while (timeLeft > 0)
		{
			yield return null;
			
			timeLeft = Mathf.Max(0.0f, timeLeft - Time.deltaTime);
			float pct = (transitionTime - timeLeft) / transitionTime;
			// The bank unwinds from -45° with factor 1 − pct². At the halfway point it is 0.75, or
			// -33.75°, so most of the straightening happens late.
			float shipRotPct = 1.0f - (pct * pct);
			
			//Twirl the player's ship as it straightens out
			this.mShipPivot.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, -45.0f * shipRotPct));
		}

		// The camera is parented explicitly, so it follows the ship even if the slide ends in a
		// different frame.
		cameraT.parent = this.mCameraRoot;

        if (GameState.Instance().currentCameraMode == CameraMode.FirstPerson)
        {
            SetCameraMode(CameraMode.FirstPerson);
        }

		this.bDoingIntro = false;
		// Distance counting begins here. Resetting the start x drops the intro flight, because
		// UpdateDistanceTraveled skipped it.
		roundStats.prevXPos = this.transform.position.x;
    }

    /// <summary>
    /// Eases the camera from its current pose onto the follow root over the given time, tracking
    /// the root as it moves. It then parents the camera to the root.
    /// </summary>
    private IEnumerator DoCameraSlideToPlayer(float transitionTime)
    {
		Transform cameraT = this.mCamera;

        // The start pose is captured once, while the target is read from the moving root every
        // frame.
        Vector3 startPos = cameraT.position;
        Quaternion startRot = cameraT.rotation;

        float timeLeft = transitionTime;
        while (timeLeft > 0)
        {
            yield return null;

            timeLeft = Mathf.Max(0.0f, timeLeft - Time.deltaTime);
            float pct = (transitionTime - timeLeft) / transitionTime;

            float camPct = Mathf.SmoothStep(0.0f, 1.0f, pct);			
			this.mCamera.rotation = Quaternion.Slerp(startRot, this.mCameraRoot.transform.rotation, camPct);
			this.mCamera.position = Vector3.Lerp(startPos, this.mCameraRoot.transform.position, camPct);
        }

		// Parenting at the end is how callers such as DoRegionWarp detect that the slide has
		// finished.
		this.mCamera.parent = this.mCameraRoot;
    }

	/// <summary>
	/// Fades the ground blur in with horizontal speed, scrolls its texture and turns it along the
	/// flight direction under the ship. The airborne speed lines are shown only while in the air.
	/// </summary>
	private void UpdateGroundBlur()
	{
		if (this.mGroundBlurObj != null)
		{
			Vector3 vel = this.mDesiredVelocity;
			vel.y = 0.0f;
			float dirLen = vel.magnitude;
			
			float groundAlpha = dirLen / this.CurrentMaxSpeed_Boosted();
			groundAlpha = Mathf.Clamp(groundAlpha, 0.0f, 1.0f);
			// Squared so the blur stays faint at low speed. At half the boosted maximum, alpha is
			// 0.25.
			groundAlpha *= groundAlpha;
			
			//Update alpha
			Material m = this.groundBlurMat;
			Color tCol = m.GetColor("_TintColor");
			
			tCol = new Color(tCol.r, tCol.g, tCol.b, groundAlpha);
			
			m.SetColor("_TintColor", tCol);
			
			const float GROUND_TEXTURE_SCROLL_SPEED = 0.02f;
			Vector2 uvs = m.GetTextureOffset("_MainTex");
			// Scroll speed is proportional to ground speed, so the texture appears to rush past at
			// a matching rate.
			uvs.y -= GROUND_TEXTURE_SCROLL_SPEED * dirLen * Time.deltaTime;
			
			m.SetTextureOffset("_MainTex", uvs);
			
			// Below one unit/s the rotation is skipped, since LookRotation needs a usable
			// direction.
			if (dirLen > 1.0f)
			{
				this.mGroundBlurObj.transform.rotation = Quaternion.LookRotation(vel);
			
				//Set ground blur position to always match the player's z-position.
				Vector3 blurPos = this.transform.position;
				blurPos.y = 0.1f;
				this.mGroundBlurObj.transform.position = blurPos;
			}
		}
		
		if (this.airBlurObj != null)
		{
			//BUGGED: Not sure why setting color creates a new material instance, but avoided that path
			this.airBlurObj.SetActive(this.IsInAir());
			
			Quaternion dirRot = Quaternion.LookRotation(this.mDesiredVelocity.normalized);
			this.airBlurObj.transform.rotation = dirRot;
		}
	}

    /// <summary>
    /// Base time is 1 second, plus 2 for each battery ability that is both unlocked and active, for
    /// up to 5 seconds. It is the time to drain the power meter from full to empty in full shadow.
    /// </summary>
    private float ShadowPowerDepleteTime()
    {
        float time = 1f;
        if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.Ability_Battery) && this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_Battery))
        {
            time += 2.0f;
        }

        if (this.StatsLogic().IsItemUnlocked(this.Stats(), ItemID.Ability_Battery2) && this.StatsLogic().IsAbilityActive(this.Stats(), ItemID.Ability_Battery2))
        {
            time += 2.0f;
        }

        return time;
    }
	
	/// <summary>
	/// Turns the light level into the power level and meter display. It tints the ship glow, twist
	/// and meter, and starts or stops the depleted warning. The power level index chosen here sets
	/// the speed scale DoPhysics uses.
	/// </summary>
	private void UpdatePowerMeter(float deltaTime)
	{
        Color meterColor = Color.white;
        Color shipGlowColor = new Color(0.19f, 0.19f, 0.19f, 1.0f);

		if (this.mPowerupBoostTimeLeft > 0)
		{
			shipGlowColor = new Color(0.51f, 0.51f, 0.51f);
		}
		
		// Taken before the update, so the change into or out of depletion can be detected below.
		bool wasDepleted = this.SolarEnergyDepleted();
		
        // A boost counts as full light, which refills the meter immediately.
        if (this.mPowerupBoostTimeLeft > 0)
        {
            this.mCurrentLightLevel = 1.0f;
        }
		
		// Nothing changes while the light level equals the power scale, so the meter only updates
		// when they differ.
		if (this.mCurrentLightLevel != mCurrentPowerLevelScale)
		{
            if (this.mCurrentLightLevel < 0.99f)
            {
                this.mReducedPowerTime += deltaTime;
            }
            else
            {
                this.mReducedPowerTime = 0;
            }

            // Counts the sunset stat once per round, the first time the sun is seen set.
            if (GameState.Instance().sunPivot.SunIsSet() && !this.sunWentDownThisRound)
            {
                this.sunWentDownThisRound = true;
                this.StatsLogic().UpdateStat(this.Stats(), PlayerStatType.SunsetsReached);
            }

			//check: should the target power level be reduced?
			//otherwise set to max power level.
			int tPowerLevel = this.mPowerMeterLevels.Length - 1;
			// The power level is adjusted from the light level only when the light is below 1 or
			// above the current scale. Otherwise the top power level is used.
			if (this.mCurrentLightLevel < 1.0f || 
				this.mCurrentLightLevel > mCurrentPowerLevelScale)
			{
				float shadowLerp = 1.0f / this.ShadowPowerDepleteTime();
				// Rising light is applied at once, while falling light drains gradually below.
				if (this.mCurrentLightLevel > mCurrentPowerLevelScale)
				{
					this.mCurrentPowerLevelScale = this.mCurrentLightLevel;
				}
				
                // A zero frame time (from StartRound) snaps the scale to the light level, so the
                // meter is correct from the first frame.
                if (deltaTime == 0.0f)
                {
                    mCurrentPowerLevelScale = mCurrentLightLevel;
                }
                else
                {
				    // Drains at 1 / depleteTime per second. With the base 1 second, going from
				    // full to 0.3 light takes 0.7 seconds, and with both batteries it takes 3.5
				    // seconds.
				    mCurrentPowerLevelScale = LinearLerp(mCurrentPowerLevelScale, 
					                                     mCurrentLightLevel, 
					                                     shadowLerp * deltaTime);
                }
				// Truncated to an index. With 5 levels and a scale of 0.6, it gives floor(2.4) =
				// 2.
				tPowerLevel = (int)(mCurrentPowerLevelScale * (this.mPowerMeterLevels.Length - 1));
			}

			// Meter texture offset runs from 0.1 when empty to 0.5 when full.
			float targetOffset = Mathf.Lerp(0.1f, 0.5f, mCurrentPowerLevelScale);
			
			mMeterMesh.material.SetTextureOffset("_MainTex", new Vector2(targetOffset, 0.0f));
			
			this.mCurrentPowerMeterLevel = tPowerLevel;
		}

		if (this.SolarEnergyDepleted())
		{
			shipGlowColor = Color.black;
			meterColor = this.meterBlinkColor;
			
			// The untimed, priority-10 warning and the blink start only on entering depletion, and
			// only when a meter sound is assigned.
			if (!wasDepleted && this.mMeterSound != null)
			{
				this.SetPlayerMessage("[Solar Energy Depleted!]", -1.0f, 10, true);
				StartCoroutine("BlinkMeter");
			}
		}
		else if (wasDepleted)
		{
            // Leaving depletion clears the message with a null call, which ignores priority, and
            // stops the blink by name.
            this.SetPlayerMessage(null);
			StopCoroutine("BlinkMeter");
		}
		
		// When not depleted the meter is set to white, and while depleted it shows the blinking
		// color that BlinkMeter writes.
		this.mMeterMesh.gameObject.GetComponent<Renderer>().material.color = meterColor;
		
		if (this.shipGlowMaterial != null)
		{
			this.shipGlowMaterial.SetColor("_TintColor", shipGlowColor);
		}
		this.twistMaterial.SetColor("_TintColor", shipGlowColor);
	}
	
	/// <summary>
	/// Runs until stopped by name. Every second it plays the meter sound once and writes red and
	/// then clear into meterBlinkColor for half a second each.
	/// </summary>
	private IEnumerator BlinkMeter()
	{
		for (;;)
		{
            if (this.mMeterSound != null)
            {
                this.MusicGenerator().PlayOneShotFX(this.mMeterSound, Camera.main.GetComponent<AudioSource>());
            }
			this.meterBlinkColor = Color.red;
			yield return new WaitForSeconds(0.5f);
			
			this.meterBlinkColor = Color.clear;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// A small margin above zero counts as empty, so a scale that is still draining toward 0
	/// already reports depleted.
	/// </summary>
	public bool SolarEnergyDepleted()
	{
		return (this.mCurrentPowerLevelScale <= 0.01f);
	}
		
	private void EnableBoosterJets(bool enabled)
	{
		foreach (MeshRenderer jet in this.mBoosterJets)
		{
			jet.enabled = enabled;
		}
	}

	private void OnDestroy()
	{
		this.CleanupPlayerObjects();
	}
	
	/// <summary>
	/// Destroys only when the object itself is deactivated, not when only this component is
	/// disabled.
	/// </summary>
	private void OnDisable()
	{
		if (!base.gameObject.activeSelf)
		{
			if (this.mGroundBlurObj != null)
			{
				Destroy(this.mGroundBlurObj);
			}

			if (this.spawnedDeathFX != null)
			{
				Destroy(this.spawnedDeathFX);
			}	
		}
	}

	/// <summary>
	/// Switches between the default and first-person cameras. Any other mode is left unchanged.
	/// </summary>
	public void ToggleCameraMode()
	{
		var curCamMode = GameState.Instance().currentCameraMode;
		
		if (curCamMode == CameraMode.Default)
		{
			SetCameraMode(CameraMode.FirstPerson);
		}
		else if (curCamMode == CameraMode.FirstPerson)
		{
			SetCameraMode(CameraMode.Default);
		}
	}
	
	/// <summary>
	/// First person moves the follow root to 2 up and 4 forward and hides the ship mesh. Default
	/// restores the definition's offset and shows it. The mode is saved to the game state, so the
	/// next round's intro reapplies it.
	/// </summary>
	private void SetCameraMode(CameraMode mode)
	{
		var cameraOffset = Vector3.zero;
		var cameraRotation = Quaternion.identity;
		
		switch (mode)
		{
		case CameraMode.Default:
			cameraOffset = this.playerDef.cameraOffset.ToVector();
			cameraRotation = Quaternion.Euler(playerDef.cameraRotation.ToVector());
			this.mShipPivot.gameObject.SetActive(true);
			break;
		
		case CameraMode.FirstPerson:
			cameraOffset = new Vector3(0, 2, 4);
			cameraRotation = Quaternion.identity;
			this.mShipPivot.gameObject.SetActive(false);
		break;
		}
		
		InitializeCameraRoot(cameraOffset, cameraRotation);
		GameState.Instance().currentCameraMode = mode;
    }

	/// <summary>
	/// Increases with every SetPlayerMessage call that is accepted. Message coroutines compare
	/// against it to tell whether they are still the latest.
	/// </summary>
	private int mPlayerMsgIndex = 0;

    //Player actions
    private bool bPendingAction = false;
    /// <summary>
    /// True from StartRound until EndRound or entering a portal. Steering and the in-race checks in
    /// DoPhysics run only while it is set.
    /// </summary>
    private bool bRacing = false;

    /// <summary>
    /// Coins needed to raise the multiplier by one. It is static and public, so changing it affects
    /// every player.
    /// </summary>
    public static int TRI_COMBO_COUNT_MAX = 5;
	
	/// <summary>
	/// Event name that the T debug key fires.
	/// </summary>
	public string gameEventTest = string.Empty;

    /// <summary>
    /// Makes sure the sunset stat counts only once per round.
    /// </summary>
    private bool sunWentDownThisRound = false;
	/// <summary>
	/// True while the intro sequence runs. It pins hover height, blocks steering and skips distance
	/// counting.
	/// </summary>
	private bool bDoingIntro = false;
}
