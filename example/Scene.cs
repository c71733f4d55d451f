using UnityEngine;
using Parse;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds what the game's Unity scene holds: the game state under its persistent root, the UI
/// camera with its screens, the cameras, and the prefabs as templates under an inactive holder
/// (a prefab is not part of the running scene; its copies are). Art is a blank placeholder.
/// </summary>
public class Scene
{
	public GameState gameState;
	GameObject prefabs;

	public static Scene Build()
	{
		Scene scene = new Scene();
		scene.prefabs = new GameObject("Prefabs");
		scene.prefabs.SetActive(false);

		GameObject root = new GameObject("PersistentRoot");
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>().fieldOfView = 60f;
		mainCamera.AddComponent<AudioSource>();
		mainCamera.AddComponent<Bloom>();
		mainCamera.AddComponent<BloomOptimized>();
		mainCamera.AddComponent<Antialiasing>();
		mainCamera.transform.position = new Vector3(-60f, 20f, 0f);

		BuildUI();

		GameObject vrCamera = new GameObject("VRUICamera");
		vrCamera.AddComponent<Camera>();
		ColorOverlay viewBlock = vrCamera.AddComponent<ColorOverlay>();
		viewBlock.shader = Shader.Find("Hidden/ColorOverlay");
		// Hides the view while a world loads in VR.
		viewBlock.color = Color.black;
		vrCamera.SetActive(false);
		GameObject rearViewBlock = new GameObject("VRRearViewBlock");
		rearViewBlock.SetActive(false);

		GameObject ground = new GameObject("Ground");
		ground.layer = GameState.LAYER_GROUND;
		BoxCollider groundBox = ground.AddComponent<BoxCollider>();
		groundBox.center = new Vector3(0f, -0.5f, 0f);
		groundBox.size = new Vector3(20000f, 1f, 20000f);

		GameObject stateObj = Child(root, "GameState");
		GameState gs = stateObj.AddComponent<GameState>();
		scene.gameState = gs;
		gs.mPlayerStartPoint = new GameObject("PlayerStartPoint").transform;
		gs.mPlayerStartPoint.rotation = Quaternion.Euler(0f, 90f, 0f);
		gs.cameraStartTransform = new GameObject("CameraStart").transform;
		gs.cameraStartTransform.position = mainCamera.transform.position;
		gs.cameraStartTransform.rotation = Quaternion.Euler(10f, 90f, 0f);
		gs.primaryCamera = mainCamera;
		gs.primaryCameraRoot = mainCamera.transform;
		gs.VRUICamera = vrCamera;
		gs.vrRearViewBlock = rearViewBlock;
		gs.mGroundObject = ground;
		gs.mHorizonRoot = new GameObject("HorizonRoot");
		gs.introTitleText = new GameObject("IntroTitle").AddComponent<TextMesh>();
		gs.DiffusionObj = new GameObject("Diffusion").AddComponent<Diffusion>();
		gs.mStatsLogic = stateObj.AddComponent<PlayerStats>();
		gs.mAssetLibrary = stateObj.AddComponent<GameEventAssetLibrary>();
		gs.mAssetLibrary.musicClips = new AudioClip[] { Clip("WorldMusic", 60f) };
		// The sun's angle from the zenith over a day: shadows grow from about half a building's
		// height to under three heights, so at sunset a third of the ground is in shade and a
		// tall tower's shadow still takes about a second to cross (the meter's drain time).
		gs.mMinSunAngle = 30f;
		gs.mMaxSunAngle = 70f;
		gs.mAudio_GameOver = Clip("GameOver", 30f);
		gs.GoogleAnalyticsObjPrefab = scene.Prefab("GoogleAnalytics");
		gs.mHudTemplate = scene.Prefab("HUD").AddComponent<RaceTheSunHUD>();
		gs.SunPivotPrefab = scene.Prefab("SunPivot").AddComponent<SunPivot>();
		gs.mSpawnManagerPrefab = scene.Prefab("SpawnManager").AddComponent<WorldSpawnManager>();
		gs.editorPrefab = scene.Prefab("WorldEditor").AddComponent<WorldEditor>();
		gs.mMusicGeneratorPrefab = scene.BuildMusicGenerator();
		gs.mPlayerPrefab = new Player[] { scene.BuildPlayer() };

		// The rendering test's on-screen buttons, with a blank building to add.
		GameObject building = scene.Prefab("Building");
		Mesh(building, null);
		new GameObject("PerformanceTester").AddComponent<PerformanceTester>().buildingPrefabs = new GameObject[] { building };

		GameObject parse = scene.Prefab("ParseInitializer");
		parse.AddComponent<ParseInitializeBehaviour>();
		EngineHost.RegisterResource("ParseInitializer", parse);
		return scene;
	}

	static void BuildUI()
	{
		GameObject cam = new GameObject("NGUICamera");
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		NGUIManager gui = cam.AddComponent<NGUIManager>();
		gui.dialogObj = Child(cam, "Dialog");
		gui.userWorldMsgObj = Child(cam, "UserWorldMsg");
		gui.screen_Launch = Child(cam, "Launch").AddComponent<NGUIScreen_Launch>();
		gui.screen_Launch.newVersionObj = Child(gui.screen_Launch.gameObject, "NewVersion");
		gui.screen_Objectives = Child(cam, "Objectives").AddComponent<NGUIScreen_Objectives>();
		gui.screen_Worlds = Child(cam, "Worlds").AddComponent<NGUIScreen_Worlds>();
		gui.screen_Leaderboards = Child(cam, "Leaderboards").AddComponent<NGUIScreen_Leaderboards>();
		gui.screen_Options = Child(cam, "Options").AddComponent<NGUIScreen_Options>();
		GameObject gameOver = Child(cam, "GameOver");
		gui.screen_GameOver = gameOver.AddComponent<NGUIScreen_GameOver>();
		gui.screen_GameOver.deathMessageLabel = Label(gameOver, "DeathMessage");
		gui.screen_GameOver.newHighscoreObj = Child(gameOver, "NewHighscore");
		GameObject hud = Child(cam, "GameHud");
		NGUIScreen_GameHud gameHud = hud.AddComponent<NGUIScreen_GameHud>();
		gameHud.hudMsgObj = Child(hud, "Message");
		gameHud.messageLabel = Label(gameHud.hudMsgObj, "MessageLabel");
		gameHud.scoreLabel = Label(hud, "Score");
		gameHud.multiplierLabel = Label(hud, "Multiplier");
		gameHud.portalIndicatorObj = Child(hud, "PortalIndicator");
		gameHud.pauseObj = Child(hud, "Pause");
		UILabel fps = Label(hud, "FPS");
		fps.gameObject.AddComponent<FPS_Display>().display = fps;
		gui.gameHUD = gameHud;
	}

	MusicGenerator BuildMusicGenerator()
	{
		MusicGenerator music = Prefab("MusicGenerator").AddComponent<MusicGenerator>();
		music.IntroTrack = Clip("Intro", 20f);
		music.menuLoopSound = Clip("MenuLoop", 60f);
		music.PostStageTrack = Clip("PostStage", 4f);
		// Shorter than the 2 s from the start to region 0: it ends as region 0 begins, and the
		// stage melody follows.
		music.PreRoundTrack = Clip("PreRound", 1f);
		music.mSundownMusic = Clip("Sundown", 30f);
		// Three quarters through the day (30 to 70 degrees).
		music.mSunDownMusicSunAngle = 60f;
		music.allStageMelodyInfo = new StageMelodyInfo[3];
		for (int i = 0; i < music.allStageMelodyInfo.Length; i++)
		{
			music.allStageMelodyInfo[i] = new StageMelodyInfo();
			music.allStageMelodyInfo[i].mMusicTrack = Clip("Stage" + i, 16f);
		}
		// Thirds of a chunk: at the start speed (2.5 units a frame) the subdivision test never
		// sees a quarter-chunk crossing, so region 0's melody would not start.
		music.ChunkSubdivisions = 3;
		return music;
	}

	Player BuildPlayer()
	{
		GameObject ship = Prefab("PlayerShip");
		ship.layer = 11;
		CharacterController controller = ship.AddComponent<CharacterController>();
		controller.height = 4f;
		controller.radius = 2f;
		ship.AddComponent<TrailTwist>();
		ship.AddComponent<PlaneShadow>();
		Player player = ship.AddComponent<Player>();
		ship.AddComponent<NotifyOnDestroy>();

		GameObject pivot = Child(ship, "ShipPivot");
		player.mShipPivot = pivot.transform;
		player.mShipMesh = Mesh(pivot, "playership");
		player.mGlowMesh = Mesh(pivot, "Glow");
		player.mMeterMesh = Mesh(pivot, "Meter");
		player.twistShaderMesh = Mesh(pivot, "Trail");
		player.mJumpPowerupMesh = Mesh(pivot, "JumpPowerup");
		player.mShieldPowerupMesh = Mesh(pivot, "ShieldPowerup");
		player.mBoosterTrailPlanes = new MeshRenderer[] { Mesh(pivot, "BoosterTrailL"), Mesh(pivot, "BoosterTrailR") };
		player.mBoosterJets = new MeshRenderer[] { Mesh(pivot, "BoosterJetL"), Mesh(pivot, "BoosterJetR") };
		player.mTurnJets = Child(pivot, "TurnJets");
		player.wingTipFX_Default = new GameObject[] { Child(pivot, "WingTipL"), Child(pivot, "WingTipR") };
		player.wingTipFX_Water = new GameObject[] { Child(pivot, "WingTipWaterL"), Child(pivot, "WingTipWaterR") };
		player.leftProjector = Child(pivot, "LeftDecal").AddComponent<Projector>();
		player.leftProjector.material = new Material(Shader.Find("Projector/Decal"));
		player.rightProjector = Child(pivot, "RightDecal").AddComponent<Projector>();
		player.rightProjector.material = new Material(Shader.Find("Projector/Decal"));
		player.defaultTexture = new Texture2D(4, 4);

		GameObject cameraPivot = Child(ship, "PlayerCameraPivot");
		player.mCameraRoot = Child(cameraPivot, "PlayerCameraRoot").transform;
		player.engineAudioSource = ship.AddComponent<AudioSource>();

		player.mParticlePrefab = Prefab("Sparks").AddComponent<ParticleSystem>();
		player.mDeathFXTemplate = Prefab("DeathFX").AddComponent<ParticleSystem>();
		player.mDeathEmberFXTemplate = Prefab("DeathEmbers").AddComponent<ParticleSystem>();
		player.mMagnetFXPrefab = Prefab("MagnetFX");
		player.mGroundBlurPrefab = Prefab("GroundBlur");
		Mesh(player.mGroundBlurPrefab, null);
		player.mWarpPortalPrefab = Prefab("WarpPortal");
		player.mWarpPortalPrefab.AddComponent<BoxCollider>().isTrigger = true;
		player.mShieldPortalPrefab = Prefab("ShieldPortal");
		player.SkyMessageTemplate = SkyMessage("SkyMessage");
		player.SkyMessageTemplate_Intro = SkyMessage("SkyMessageIntro");
		player.StoryMsgs = Prefab("StoryMessages").AddComponent<StoryMessages>();

		player.mMeterSound = Clip("Meter", 0.5f);
		player.Sound_UseShield = Clip("UseShield", 1f);
		player.mTriLevelupSound = Clip("TriLevelup", 1f);
		player.mPowerupGrabSound1 = Clip("Grab1", 0.5f);
		player.mPowerupGrabSound2 = Clip("Grab2", 0.5f);
		player.Sound_ScrapeBuilding = Clip("Scrape", 1f);
		player.Sound_Crashed = Clip("Crashed", 2f);
		player.Sound_Jumped = Clip("Jumped", 1f);

		// Tuning: forward acceleration, top speed cap, points per unit flown, the meter's
		// speed levels from empty to full, and the boost pickup.
		player.accel = 60f;
		player.absoluteMaxSpeed = 400f;
		player.mPointsPerDistance = 0.1f;
		player.mPowerMeterLevels = new Player.PowerMeterLevel[4];
		for (int i = 0; i < player.mPowerMeterLevels.Length; i++)
		{
			player.mPowerMeterLevels[i] = new Player.PowerMeterLevel();
			player.mPowerMeterLevels[i].mMeterScale = (i + 1) / 4f;
			// An empty meter gives no speed: in the dark the ship stops and the round ends.
			player.mPowerMeterLevels[i].mSpeedScale = i / 3f;
		}
		// A jump clears the tallest building (60) and lands within a region: 62 high, 7 s long.
		player.mPowerupJumpImpulse = 35f;
		player.mPowerupBoostTime = 3f;
		player.mPowerupBoostMaxSpeedScale = 1.5f;
		player.mPowerupBoostAccelScale = 2f;
		player.meterBlinkColor = Color.red;
		return player;
	}

	GameObject SkyMessage(string name)
	{
		GameObject obj = Prefab(name);
		obj.AddComponent<TextMesh>();
		Mesh(obj, null);
		return obj;
	}

	GameObject Prefab(string name)
	{
		return Child(prefabs, name);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		return obj;
	}

	static UILabel Label(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UILabel>();
	}

	/// <summary>A blank mesh renderer with its own material; with no name, on the object itself.</summary>
	static MeshRenderer Mesh(GameObject parent, string name)
	{
		GameObject obj = name == null ? parent : Child(parent, name);
		MeshRenderer mesh = obj.AddComponent<MeshRenderer>();
		mesh.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
		return mesh;
	}

	static AudioClip Clip(string name, float seconds)
	{
		return AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
	}
}
