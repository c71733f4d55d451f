/*
 * Coordinates the whole game from one scene object. Start launches DoLoadSequence, which reads
 * command-line flags and brings up input, UI, save data (merged with a cloud copy when the
 * platform allows), directories, Parse, the platform layer, world objects and preloaded world
 * definitions, then fades out the splash screen. After that the game moves through mCurrentState
 * via SetGameState, which keeps the HUD, music generator and GUI manager in step. A world is
 * entered through EnterGameMode, whose coroutine builds a WorldDefinition from a file, a cached
 * copy or a preloaded definition plus an additive scene, then calls GotoModeStart and StartRound;
 * NotifyPlayerDied ends the round and NotifyPlayerRestart begins the next. Portal trips record the
 * master world and region in portalSaveWorldState, load a portal world and later resume the master
 * world at the following region, with inPortalWorld and returningFromPortalWorld keeping round
 * statistics across the trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using Parse;
using System.IO;
using Process = System.Diagnostics.Process;
using Environment = System.Environment;
using UnityEngine.SceneManagement;

/// <summary>
/// Other scripts reach this component through Instance(); fields marked NonSerialized are runtime
/// state rather than inspector settings.
/// </summary>
public class GameState : MonoBehaviour 
{
	public const string IOS_APP_STORE_LINK = "http://cylelin.com/racethesun/";
	public Transform mPlayerStartPoint;
	[System.NonSerialized]
	public Player mPlayer;
	[System.NonSerialized]
	public CurrentRoundStats roundStats;
	[System.NonSerialized]
	public CameraMode currentCameraMode = CameraMode.FirstPerson;
	[System.NonSerialized]
	public IOSTouchMode currentIOSTouchMode = IOSTouchMode.TouchArea;
	[System.NonSerialized]
	public AppleTVControlsToggle currentAppleTVControlsToggle = AppleTVControlsToggle.TiltToSteer;

	/// <summary>
	/// Unity layer indices; they are static fields rather than constants, so any code can reassign
	/// them at run time.
	/// </summary>
	public static int LAYER_BUILDINGS = 10;
	public static int LAYER_GROUND = 12;
	public static int LAYER_CLOUDS = 14;
	public static int LAYER_GUISHIP = 17;
	public static int LAYER_NO_COLLISION = 18;

	public GameObject GoogleAnalyticsObjPrefab;
	private GameObject GoogleAnalyticsObj;
	public PlayerStats mStatsLogic;
	[System.NonSerialized]
	public PlayerCurrentStats mStats;

	/// <summary>
	/// Bounds that GetRotationPct uses to map the sun pivot's z angle to a fraction.
	/// </summary>
	public float mMaxSunAngle;
	public float mMinSunAngle;
	public static string VersionString = "1.51";

	/// <summary>
	/// Shared by all instances, with -1 meaning no date yet. OnServerInfoReceived overwrites it
	/// with the server's date code, and GetDateSeed falls back to the local day of year while it is
	/// still -1.
	/// </summary>
	private static long DateCode = -1;

	/// <summary>
	/// Relative folder for every built-in mode and portal world; PreLoadWorldDefs reads the
	/// optimized files from here.
	/// </summary>
	public static string BUILTIN_WORLD_DIR = "./Assets/Resources/Worlds/";
	public static string STEAM_CLOUD_DIR = "STEAMCLOUD";
	/// <summary>
	/// Stays empty until InitDirectories runs during the load sequence.
	/// </summary>
	public static string USER_DEFAULT_WORLD_DIR = string.Empty;

	/// <summary>
	/// Built on every read, because Application.persistentDataPath is only known at run time.
	/// </summary>
	public static string ENDGAME_SCREENSHOT_PATH {
		get { return Application.persistentDataPath + "/endgame.png"; }
	}

	public static string LEVELUP_SCREENSHOT_PATH {
		get { return Application.persistentDataPath + "/levelup.png"; }
	}

	/// <summary>
	/// Recomputed on every EnterGameModeDelayed run, so it describes the world most recently
	/// loaded, portal worlds included.
	/// </summary>
	bool bPlayingApocalypseMode = false;

	public AudioClip mAudio_GameOver;
	/// <summary>
	/// Set only by the disable_lightfx command-line argument in ReadCommandlineArgs.
	/// </summary>
	bool disableLightFX = false;

	/// <summary>
	/// In the shown code this is assigned only through SetGameState, so the HUD, music and GUI hear
	/// of every change.
	/// </summary>
	public CurrentGameState mCurrentState = CurrentGameState.GS_LaunchScreen;

	public WorldSpawnManager mSpawnManagerPrefab;
	public GameObject groundPrefab;
    public SunPivot SunPivotPrefab;

    /// <summary>
    /// Created once in InitWorldObjects and kept across worlds; StartRound hands it each new
    /// player.
    /// </summary>
    private SunPivot mSunPivot = null;
    public SunPivot sunPivot
    {
        get { return mSunPivot; }
        set { mSunPivot = value; }
    }

	public GameObject mHorizonRoot;
	public GameObject mHorizon;
	public GameObject mGroundObject;
	/// <summary>
	/// Any value of 0 or more overrides the date seed in GetDateSeed; the default -1 keeps the
	/// date-based seed.
	/// </summary>
	public int FixedSeed = -1;

    private int RoundsPlayedThisSession
    {
        get { return mRoundsPlayedThisSession; }
        set { mRoundsPlayedThisSession = value; }
    }

	/// <summary>
	/// Destroyed by CleanupWorld and recreated lazily by StartRound, so it is null from the moment
	/// a world is cleaned up until the next round starts.
	/// </summary>
	private WorldSpawnManager mSpawnManager = null;
	public WorldSpawnManager spawnManager
	{
		get { return mSpawnManager; }
		set { mSpawnManager = value; }
	}
	public GameObject spawnErrorPrefab;

	public Player[] mPlayerPrefab;
	GameObject NGUICam;

	public delegate void OnFinishLoading();
	public GameObject objectPreviewPrefab;
	public WorldEditor editorPrefab;
	public WorldEditor editor;

	const string emailDontAskKey = "email_dontask";

	/// <summary>
	/// Counts only rounds that reset state, so entering or returning from a portal world does not
	/// add to it.
	/// </summary>
	int mRoundsPlayedThisSession = 0;

	public MusicGenerator mMusicGeneratorPrefab;
	public MusicGenerator mMusicGenerator;

	/// <summary>
	/// Stays -1 until server info arrives; GetWorldTimeLeftMS and UpdateTimeThread treat -1 as
	/// unknown.
	/// </summary>
	private long todaysWorldTimeLeftMS = -1;
	/// <summary>
	/// Time.time at which todaysWorldTimeLeftMS was received; the countdown is measured from here.
	/// </summary>
	public float timeLeftFetchedTime;

	[System.NonSerialized]
	public Transform persistentObjectRoot;

	public Transform spawnTemplateObjRoot;

	GameObject ParseInitializer;

	[System.NonSerialized]
	public WorldDefinition worldDef;
	/// <summary>
	/// Name of the additively loaded scene for an optimized world, or null when the world came from
	/// a file; CleanupWorld unloads the scene and clears the name.
	/// </summary>
	string loadedWorldSceneName = null;

	public RaceTheSunHUD mHudTemplate;

	NGUIManager guiManager;

	public bool bNewVersionAvailable = false;
	public bool bFinishedVersionCheck = false;

	/// <summary>
	/// Keyed by the mode's plain file name, although each value was loaded from the file with the
	/// _optimized suffix.
	/// </summary>
	private Dictionary<string, WorldDefinition> preloadedWorldDefs = new Dictionary<string, WorldDefinition>();


	public GameOptions mOptions = new GameOptions();
	
	public GameEventAssetLibrary mAssetLibrary = null;

	/// <summary>
	/// Captured in InitWorldObjects and handed out by GetCameraStartCoords.
	/// </summary>
	Vector3 mCameraStartPos;
	Quaternion mCameraStartRot;
	public Transform cameraStartTransform;

	/// <summary>
	/// Quality setting captured before any world runs; StartRound restores it at the start of every
	/// round.
	/// </summary>
	float shadowDistanceDefault;

	float ShadowDistanceDefault {
		get { return shadowDistanceDefault; }
	}

	[System.NonSerialized]
	Dictionary<string, object> gameVars = new Dictionary<string, object>();

	public static string CACHED_WORLD_DIR;
	public static string USER_WORLD_DIR;
	public GameObject primaryCamera;
	public Transform primaryCameraRoot;
    public GameObject VRUICamera;

    public GameObject vrRearViewBlock;
	
	public List<LocalWorldData> mAllGameTypes;
	public List<WorldInfo> mLocalPortalWorlds;
    
	/// <summary>
	/// When its fileName is set, GotoLaunchScreen opens the editor with that file instead of the
	/// launch screen.
	/// </summary>
	GameEnvironmentOverride gameOverrideParms = null;
	public GameEnvironmentOverride overrideParms {
		get { return gameOverrideParms;}
		set { gameOverrideParms = value; }
	}

	[System.NonSerialized]
	public GameObject introBuilding;
	public TextMesh introTitleText;

	public GameObject OculusObjPrefab;
	[System.NonSerialized]
	public GameObject OculusRootObj;
	[System.NonSerialized]
	public GameObject OculusLeftCam;
	public GameObject floatingTextPrefab;
	public Diffusion DiffusionObj;

	[System.NonSerialized]
	public WorldInfo currentMasterWorldInfo = null;

	[System.NonSerialized]
	public SpawnObjectScriptBase scriptComponent;

	[System.NonSerialized]
	ModWorldData portalWorldData;

	/// <summary>
	/// Non-null from the start of a portal trip until the return finishes or the launch screen is
	/// reached; RegionClearedShouldContinue and NotifyPlayerRestart branch on it.
	/// </summary>
	[System.NonSerialized]
	SavedWorldState portalSaveWorldState = null;

	[System.NonSerialized]
	public CurrentServerInfo serverInfo;

	[System.NonSerialized]
	public bool inPortalWorld = false;

	[System.NonSerialized]
	public bool returningFromPortalWorld = false;

	/// <summary>
	/// Set to true at the end of DoLoadSequence and never reset in the shown code.
	/// </summary>
	public static bool loadSequenceDone;

	private static bool useTestParseApp;
	private static bool initializedParse;

	void Start () {

		Debug.Log("GameState.Start() called. Time: " + Time.realtimeSinceStartup);
		// In a windowed Windows player, the window is set again to its current size and left
		// windowed.
		if(!Screen.fullScreen 
		   && (Application.platform == RuntimePlatform.WindowsPlayer)
		   )
		{
			Screen.SetResolution(Screen.width, Screen.height, false);
		}

		// Captured before the load sequence starts, because its steps parent persistent objects
		// under this root.
		persistentObjectRoot = transform.parent;
		StartCoroutine(DoLoadSequence());

		// Makes this GameObject Diffusion's event receiver; OnCompleted and OnCancelled below take
		// its share results.
		DiffusionObj.eventReceiver = gameObject;
	}

	private void OnCompleted(DiffusionPlatform platform) {
		if (Debug.isDebugBuild) {
			Debug.Log("Share complete on " + platform);
		}
	}

	private void OnCancelled() {
		
	}

	/// <summary>
	/// Drops the last five characters of Application.dataPath, then its final path segment. For
	/// example /x/y/Game.app/Data becomes /x/y/Game.app, then /x/y, and the result is
	/// /x/y/Documents.
	/// </summary>
	public static string GetiPhoneDocumentsPath ()
	{
		string path = Application.dataPath.Substring (0, Application.dataPath.Length - 5);
				// Strip "/Data" from path
				path = path.Substring (0, path.LastIndexOf ('/')); // Strip application name
				return path + "/Documents";		
	}

	/// <summary>
	/// Scans the list in order, compares each mode's localFile.name and returns the first match, or
	/// null. mAllGameTypes is null until InitializeGameModeList runs, so calling this earlier
	/// throws.
	/// </summary>
	public WorldInfo FindGameModeByFilename(string filename) 
	{
		for(int i = 0; i < mAllGameTypes.Count; i++)
		{
			if(mAllGameTypes[i].localFile.name == filename)
			{
				return mAllGameTypes[i];
			}
		}
		
		return null;
	}


	/// <summary>
	/// Rebuilds both lists from scratch on every call. It runs from InitWorldObjects, after save
	/// data is loaded and the platform exists, because it queries item ownership.
	/// </summary>
	public void InitializeGameModeList()
	{
		mAllGameTypes = new List<LocalWorldData>(7);
		mAllGameTypes.Add(new LocalWorldData(  "Race The Sun", "Steer your solar craft towards the sunset. Avoid shadows and darkness, and maximize points!", "Basic", GameState.BUILTIN_WORLD_DIR, true, true, true, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Apocalypse", "A mode that will truly test your skill!", "Apocalypse", GameState.BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_ApocalypseMode, true));
		mAllGameTypes.Add(new LocalWorldData(  "Labyrinth", "Navigate a complex world of tunnels, obstacles, and puzzles, in this slow but intense mode.", "Labyrinth", GameState.BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_LabyrinthMode, true));



		bool hideZen = true;
		// The Zen entry is added when the Zen item is owned or the build is a debug build;
		// otherwise hideZen becomes false and the entry is left out.
		if(Platform.GetItemOwnershipStatus("Zen") != ItemOwnershipState.Owned && !Debug.isDebugBuild)
		{
			hideZen = false;
		}

		if(hideZen)
		mAllGameTypes.Add(new LocalWorldData("Sunrise DLC", "Zone out in this special mode. No setting sun, no leaderboard - Just endless, relaxing flight.", "Zen", GameState.BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined, true));

		// Both flags reduce to Debug.isDebugBuild, so the portal modes below get showPortalWorld
		// true only in debug builds.
		bool ShowSharedEvents = Debug.isDebugBuild;


		mAllGameTypes.Add(new LocalWorldData(  "Shared Events", string.Empty, "SharedEvents", GameState.BUILTIN_WORLD_DIR, false, true, true, ItemID.Undefined, false));

		bool showPortalWorld = Debug.isDebugBuild || ShowSharedEvents;
		
		mAllGameTypes.Add(new LocalWorldData(  "The Void", "The default portal world.", "Void", GameState.BUILTIN_WORLD_DIR, showPortalWorld, Application.isEditor, false, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Sky City", "Portal world", "skycity", GameState.BUILTIN_WORLD_DIR, showPortalWorld, Application.isEditor, false, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Undersea", "Portal world", "fish", GameState.BUILTIN_WORLD_DIR, showPortalWorld, Application.isEditor, false, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Mysterious Forest", "Portal world", "trees", GameState.BUILTIN_WORLD_DIR, showPortalWorld, Application.isEditor, false, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Sunrise", "Portal world", "SunrisePortal", GameState.BUILTIN_WORLD_DIR, showPortalWorld, Application.isEditor, false, ItemID.Undefined, true));
		mAllGameTypes.Add(new LocalWorldData(  "Credits", "Playable Race The Sun credits", "Credits", GameState.BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined, true));

		// local ambiguous world file
		mLocalPortalWorlds = new List<WorldInfo>(6);
		// Fallback portal worlds. PortalWorldFailed picks one as the date seed modulo this list's
		// count, so adding, removing or reordering entries changes which world a given seed
		// selects.
		mLocalPortalWorlds.Add(new LocalWorldData("The Void", string.Empty, "Void", GameState.BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
		mLocalPortalWorlds.Add(new LocalWorldData("Sky City", string.Empty, "skycity", GameState.BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
		mLocalPortalWorlds.Add(new LocalWorldData("Undersea", string.Empty, "fish", GameState.BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
		mLocalPortalWorlds.Add(new LocalWorldData("Mysterious Forest", string.Empty, "trees", GameState.BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));
		mLocalPortalWorlds.Add(new LocalWorldData("Sunrise", string.Empty, "SunrisePortal", GameState.BUILTIN_WORLD_DIR, false, false, false, ItemID.Undefined, true));

	}

	/// <summary>
	/// Only a change of state creates or destroys the analytics object; enabling when already
	/// enabled, or disabling when already disabled, just rewrites Analytics.isEnabled. The created
	/// object sits under persistentObjectRoot.
	/// </summary>
	public void SetAnalyticsEnabled(bool enabled)
	{
		if(enabled && Analytics.isEnabled == false)
		{
			GoogleAnalyticsObj = Instantiate(GoogleAnalyticsObjPrefab) as GameObject;
			GoogleAnalyticsObj.transform.parent = persistentObjectRoot;
			Debug.Log("Anonymous statistics enabled.");
		}
		
		if(!enabled && Analytics.isEnabled == true)
		{
			Destroy(GoogleAnalyticsObj);
			Debug.Log ("Anonymous statistics disabled.");
		}
		
		Analytics.isEnabled = enabled;
	}

	/// <summary>
	/// Runs at the end of the load sequence. A missing send_stats key reads as 0 and leaves
	/// analytics off; a missing IOSTouchMode key keeps the current mode.
	/// </summary>
	public void SettingsLoaded() {
		SetAnalyticsEnabled(SaveGame.GetInt("send_stats", 0) == 1);
		currentIOSTouchMode = (IOSTouchMode)SaveGame.GetInt("IOSTouchMode", (int)currentIOSTouchMode);
	}

	/// <summary>
	/// Reapplies the stats preference after a save, so toggling send_stats in the options creates
	/// or destroys the analytics object.
	/// </summary>
	public void SettingsSaved() {
		SetAnalyticsEnabled(SaveGame.GetInt("send_stats", 0) == 1);
	}

    bool gotLeaderboardScores = false;

    /// <summary>
    /// Index of the next key expected in levelUpCheat.
    /// </summary>
    int levelupCheatProgress = 0;


	KeyCode[] levelUpCheat = new KeyCode[] {
		KeyCode.L,
		KeyCode.O,
		KeyCode.V,
		KeyCode.E,
	};

    static bool isVRModeOn = false;

	public void Update()
	{
        // Moves the VR rear-view block to the main camera's position every frame.
        if (vrRearViewBlock)
        {
            vrRearViewBlock.transform.position = Camera.main.transform.position;
        }

		// The controller hot-plug check runs on every 30th frame, about twice a second at 60 fps.
		if(Time.frameCount % 30 == 0)
		{
			RTSInput.TestHotPlug();
		}

		bool enableKeyboardCheats = false;
		// Debug keys: R resets all save data, P forces a portal trip during play, and H toggles
		// the HUD camera. All of them are ignored while a UI input field has focus.
		if(Debug.isDebugBuild || enableKeyboardCheats == true)
		{
			if(!UICamera.inputHasFocus)
			{
				if(!UICamera.inputHasFocus && Input.GetKeyDown(KeyCode.R))
				{
					SaveGame.DebugResetAll();
				}

				if(mPlayer && mCurrentState == CurrentGameState.GS_Playing && Input.GetKeyDown(KeyCode.P))
				{
					mPlayer.NotifyEnteringPortal();
					EnterPortalWorld();
				}

				if (Input.GetKeyDown(KeyCode.H)) {
					Debug.Log("toggling HUD");
					Camera hudCam = NGUIManager.Instance().gameObject.GetComponent<Camera>();
					if (hudCam) {
						hudCam.enabled = !hudCam.enabled;
					}
				}

			}
		}

		// The level-up cheat sequence is checked every frame in every build.
		bool enableCheatCodes = true;
		if (enableCheatCodes) {
			CheckCheatCodeInput();
		}

		// MovementManager is advanced from here, once per frame.
		MovementManager.UpdateAll();
	}

	/// <summary>
	/// Returns the pose captured from cameraStartTransform in InitWorldObjects; before that call
	/// both values are defaults.
	/// </summary>
	public void GetCameraStartCoords(out Vector3 position, out Quaternion rotation)
	{
		position = mCameraStartPos;
		rotation = mCameraStartRot;
	}
	
	/// <summary>
	/// Always loads the English strings, whatever the system language is.
	/// </summary>
	void InitLanguage()
	{
		StringManager.LoadStrings(SystemLanguage.English);
	}

	/// <summary>
	/// Allocates 1024 × 20 = 20,480 one-kilobyte arrays, about 20 MB, then drops every reference so
	/// all of it becomes garbage. The net effect is that the managed heap grows once, during
	/// loading.
	/// </summary>
	void InitGrowHeap()
	{
		int ramMB = 20;
		int numObjects = 1024	* ramMB; 
		object[] objs = new object[numObjects];
		for(int i = 0; i < objs.Length; i++)
		{
			objs[i] = new byte[1024];
		}
		objs = null;
	}

	/// <summary>
	/// Resolves the user's Documents folder, falling back to Application.persistentDataPath when it
	/// does not exist. It then creates RaceTheSunWorlds and its CachedCommunityWorlds subfolder if
	/// they are missing; a CreateDirectory exception here would end the load coroutine.
	/// </summary>
	void InitDirectories()
	{
		string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		if(!Directory.Exists(documentsFolder))
		{
			Debug.Log("Couldn't find Documents directory for creating user levels, falling back to: " + Application.persistentDataPath);
			documentsFolder = Application.persistentDataPath;
		}
		
		USER_DEFAULT_WORLD_DIR = Path.Combine(documentsFolder, "RaceTheSunWorlds");
		CACHED_WORLD_DIR = Path.Combine(USER_DEFAULT_WORLD_DIR, "CachedCommunityWorlds");
		
		if(!Directory.Exists(USER_DEFAULT_WORLD_DIR)) 
		{
			Debug.Log("Creating user world directory: " + USER_DEFAULT_WORLD_DIR);
			Directory.CreateDirectory(USER_DEFAULT_WORLD_DIR);
			Debug.Log("..Done");
		}
		
		if(!Directory.Exists(CACHED_WORLD_DIR))
		{
			Debug.Log("Creating world cache directory");
			Directory.CreateDirectory(CACHED_WORLD_DIR);
			Debug.Log("..Done");
		}
		
		// USER_WORLD_DIR starts equal to the default but is a separate field, so other code can
		// point it elsewhere.
		USER_WORLD_DIR = USER_DEFAULT_WORLD_DIR;
		
		Debug.Log("User World Directory: " + USER_WORLD_DIR);
	}


	/// <summary>
	/// Create and initialize game singletons, such as the scene camera.
	/// </summary>
	void InitWorldObjects()
	{
		// Captured before anything in this method changes quality settings, so StartRound can
		// restore it.
		shadowDistanceDefault = QualitySettings.shadowDistance;

		// Script component passed to GameEventStateManager.ExecuteEvent when StartRound fires the
		// GameStart event.
		scriptComponent = this.gameObject.AddComponent<SpawnObjectScriptBase>();

		Debug.Log ("version: " + VersionString);

		introBuilding = GameObject.Find("introbuilding");

		// Create HUD
		RaceTheSunHUD hudObj = (RaceTheSunHUD )GameObject.Instantiate(mHudTemplate);
		// Init is reached through RaceTheSunHUD.Instance(), not through the hudObj reference just
		// created.
		RaceTheSunHUD.Instance().Init();

		// Start pose saved once for GetCameraStartCoords.
		mCameraStartRot = cameraStartTransform.rotation;
		mCameraStartPos = cameraStartTransform.position;

		// Other environment / scene setup
		InitBloom();

		GameObject SunPivotPrefabObj = SunPivotPrefab.gameObject;
		// The sun pivot is spawned at the origin with the prefab's rotation and kept for the whole
		// session.
		mSunPivot = ((GameObject)GameObject.Instantiate(SunPivotPrefabObj, Vector3.zero, SunPivotPrefabObj.transform.rotation)).GetComponent<SunPivot>();
		mSunPivot.Init();

		// The mode list is built last here; the platform already exists by now, and the list needs
		// it to check ownership.
		InitializeGameModeList();
	}


    
	/// <summary>
	/// With useOptimized fixed at false, classic Bloom is enabled, BloomOptimized is disabled, and
	/// Antialiasing is on unless the quality level is Low. Each effect is looked up on
	/// primaryCamera and skipped when absent.
	/// </summary>
	void InitBloom()
	{

		UnityStandardAssets.ImageEffects.Bloom bloomObj = (UnityStandardAssets.ImageEffects.Bloom)primaryCamera.GetComponent("Bloom");
		UnityStandardAssets.ImageEffects.BloomOptimized bloomObjOpt = (UnityStandardAssets.ImageEffects.BloomOptimized)primaryCamera.GetComponent("BloomOptimized");
		UnityStandardAssets.ImageEffects.Antialiasing antiAliasingObj = primaryCamera.GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
		
		bool useOptimized = false;

		if(bloomObj)
		{
			bloomObj.enabled = (useOptimized == false);
		}
		
		if(bloomObjOpt)
		{
			bloomObjOpt.enabled = useOptimized;
		}
		
		bool lowquality = QualitySettings.GetQualityLevel() == (int)ERTS_QUALITY.Low;
		if(antiAliasingObj)
		{
			antiAliasingObj.enabled = (useOptimized == false) && (lowquality == false);
		}
		
	}

	void InitAudioSettings()
	{
		Debug.Log ("Speaker mode: " + AudioSettings.speakerMode);
	}

	IEnumerator DoLoadSequence()
	{
		float startTime = Time.realtimeSinceStartup;
		Debug.Log("Loading Race the Sun version: " + VersionString);

		// SetPaused sets timeScale to 0, so the sequence starts from a running clock.
		Time.timeScale = 1f;

		// Command-line arguments are read first, so a reset flag clears PlayerPrefs before
		// SaveGame.Init reads anything.
		ReadCommandlineArgs();
        RTSInput.InitializeInput();
        InitAudioSettings();

		NGUICam = GameObject.Find("NGUICamera");
		// Removes the AudioListener from the GUI camera's object before the GUI manager is
		// initialised.
		if (NGUICam) {
            guiManager = NGUICam.GetComponent<NGUIManager>();
            Destroy(guiManager.gameObject.GetComponent<AudioListener>());
            guiManager.Init();
        }
		
		// Two frames pass so the launch screen can draw before the heavier setup below.
		yield return null;
		yield return null;

		SetVRViewBlockEnabled(false);
		NGUIManager.Instance().screen_Launch.DoStartupInit();

        // SaveGame, directories, Parse and the platform are set up before sign-in polling, which
        // relies on the platform object that InitPlatform creates.
        SaveGame.Init();
        InitDirectories();
        InitParse();
        InitPlatform();
		InitLanguage();
		InitGrowHeap();

        // Wait for Platform SDK to init login
        while (!Platform.IsSignedIn().HasValue) {
            yield return null;
        }

        NGUIManager.Instance().screen_Launch.LoginFinished();

        Dictionary<string, object> localData = null;

        // Local save data is always read first; the online branch merges against it and the
        // failure branch falls back to it.
        yield return StartCoroutine(Platform.DoLoadLocal((keys) => {
            localData = SaveGame.KeyListToDictionary(keys);
        }));

        // debug resolution
        Debug.Log("Current Resolution: " + Screen.currentResolution.width + "," + Screen.currentResolution.height +
                  " Window size: " + Screen.width + "," + Screen.height);

        // Cloud data is merged only when the platform supports it and disable_cloud_save is 0 or
        // missing. When the cloud load fails, the local data alone is loaded; each branch ends in
        // SaveGame.Load.
        if (Platform.SupportsSaveToCloud() && SaveGame.GetInt("disable_cloud_save", 0) == 0) {

            Dictionary<string, object> onlineData = null;
            yield return StartCoroutine(Platform.DoLoadOnline((keys) => {
                onlineData = SaveGame.KeyListToDictionary(keys);
                var mergedSaveData = SaveGame.MergeSaveDataDictionary(localData, onlineData);

                object testVal;
                // Logs the merged RoundsPlayed value when it is present, as a check on the merge.
                if (mergedSaveData.TryGetValue(PlayerStatType.RoundsPlayed.ToString(), out testVal)) {
                    Debug.Log(testVal);
                }

                SaveGame.Load(mergedSaveData);

                Debug.Log("Loaded and merged online save file.");
            },
                (failReason) => {
                    Debug.Log("Didn't load cloud save. Reason: " + failReason);
                    SaveGame.Load(localData);
                }));

        } else {
            SaveGame.Load(localData);
        }

        // A disable_vsync value of 1 turns vertical sync off; 0 or a missing key keeps the quality
        // setting's vsync.
        if (SaveGame.GetInt("disable_vsync", 0) == 1) {
            QualitySettings.vSyncCount = 0;
        }

        CylelinUser userObj = CylelinUser.Instance();

		InitWorldObjects();

		yield return StartCoroutine(Platform.QueryDLCInfo());
        
        MovementManager.init();

		// Reset Event State
		GameEventStateManager.Init();

		// Load all full world defs
		PreLoadWorldDefs();

		// The launch screen is entered before stats exist; on this first run none of the world
		// fields that CleanupWorld checks are set.
		GotoLaunchScreen(false);

		// Stats are created after save data has loaded, and InitializeStats fills them.
		mStats = new PlayerCurrentStats();
		mStatsLogic.InitializeStats(mStats);

        if(mStats == null)
        {
            Debug.LogError("GameState.mStats was null after initialization!");
        }
        
		Debug.Log("Syncing local highscores with leaderboard...");

		// The highscore sync is awaited, but the server-info request after it runs in the
		// background and is not waited for.
		yield return StartCoroutine(SyncLocalHighscoresWithLeaderboard(false));
		
		Debug.Log("Getting ServerInfo...");
		StartCoroutine(Platform.GetServerInfo(OnServerInfoReceived, OnServerInfoFailed));

		Debug.Log("Loading options...");
		// Passing false loads the volume options from save data into mOptions.
		SerializeOptions(false);

		SpawnMusicGenerator();
		mMusicGenerator.SetGameState(CurrentGameState.GS_LaunchScreen);

		// Analytics
		string skuCode = GetSkuCode();
		// Build label for analytics, for example 1.51_drmfree.
		string buildType = VersionString + "_" + skuCode;
		Analytics.Init(buildType);
		SettingsLoaded();
		
		Analytics.TrackPageView("GameLaunch");

		// Init static classes
		WorldSpawnManager.StaticInit();
        
		RTSInput.UpdateUIControllerStrings();
        
        if(mStats == null)
        {
            Debug.LogError("GameState.mStats was null at the end of DoLoadSequence()");
        }

		// startTime is moved two seconds back, so timeDiff below comes out at about 2 s plus the
		// time TestForNewController takes. logoTimeLeft is then about 4 − 2 = 2 s, so the splash
		// waits roughly two more seconds however long loading took, and the logged load time shows
		// that value of about 2 s.
		startTime = Time.realtimeSinceStartup - 2f;

		RTSInput.TestForNewController();

		// Wait until logo animations are complete
		float timeDiff = Time.realtimeSinceStartup - startTime;
		float logoTimeLeft = 4f - timeDiff;

		if(logoTimeLeft > 0)
		{
			yield return new WaitForSeconds(logoTimeLeft);
		}

		// The splash fades and the loading view block is removed only after that wait;
		// loadSequenceDone is set last.
		NGUIManager.Instance().screen_Launch.FadeOutSplashScreen();
		GameObject loadingViewBlock = GameObject.Find("LoadingCameraViewBlock");
		if(loadingViewBlock) Destroy(loadingViewBlock);

		loadSequenceDone = true;

		Debug.Log ("Load Sequence Done. Time: " + Time.realtimeSinceStartup + "load sequence time: " + timeDiff );
	}

	public void OnUpdateUser() {
		
	}

	/// <summary>
	/// Runs the three scoring modes one after another; force re-reads the leaderboard even when a
	/// local all-time score exists.
	/// </summary>
	public IEnumerator SyncLocalHighscoresWithLeaderboard(bool force) {
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Basic", force));
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Apocalypse", force));
		yield return StartCoroutine(UpdateLocalKeysAndScoresFromLeaderboard("Labyrinth", force));
	}

	/// <summary>
	/// When local scores exist and the all-time score is 0 or force is set, this asks the platform
	/// for the all-time rank. A rank above 0 with a higher server score replaces the local value
	/// and saves it under the mode's all-time key.
	/// </summary>
	IEnumerator UpdateLocalKeysAndScoresFromLeaderboard(string worldName  , bool force)
	{

		Int64 dailyScore = 0;
		Int64 alltimeScore = 0;

		bool check = SaveGame.GetLocalScoresForLevel (worldName, out dailyScore, out alltimeScore);
		if (check) {
			if (alltimeScore == 0 || force == true) {
				WorldInfo worldInfo = mAllGameTypes.Find(info => info.localFile.name == worldName);
					
				// Example: a local score of 0 and a server reply of rank 12 with 5000 make
				// alltimeScore 5000, which is saved under BasicHighscore.
				yield return StartCoroutine(Platform.GetRank(worldInfo, LeaderboardType.AllTime, (int rank, long score) => {
					if(rank > 0 && alltimeScore < score) {
						alltimeScore = score;

						string alltimeKey;
						string dailyKey;
						if (GetSaveKeysForLevel(worldInfo, out alltimeKey, out dailyKey)) {
							SaveGame.SetLong(alltimeKey, alltimeScore);
						}
					}
				}));
			}
		}

		// Any positive all-time score, local or fetched, sets the level's browser save key to 1.
		string saveKey = WorldBrowser.GetSaveKeyForLevelName(worldName);
		if (alltimeScore > 0 && !string.IsNullOrEmpty(saveKey)) {
			SaveGame.SetInt(saveKey, 1);
		}
	}

    /// <summary>
    /// Only modes with optimizedLoad are preloaded. Each definition comes from the file with the
    /// _optimized suffix and is stored under the plain name that EnterGameModeDelayed looks up.
    /// Dictionary.Add throws on a repeated name, so mode file names must be distinct and this must
    /// run only once.
    /// </summary>
    void PreLoadWorldDefs() {
        for (int i = 0; i < mAllGameTypes.Count; i++) {
            WorldInfo info = mAllGameTypes[i];
            if (info.optimizedLoad) {
                var levelName = info.optimizedLoad ? info.localFile.name + "_optimized" : info.localFile.name;
                preloadedWorldDefs.Add(info.localFile.name, WorldSaveLoad.LoadFromFile(levelName, false, BUILTIN_WORLD_DIR, false).worldDef);
            }
        }
    }

	/// <summary>
	/// An argument of reset deletes all PlayerPrefs, saves the empty set and sets
	/// SaveGame.needsReset; disable_lightfx only sets a flag. Matching is exact and case-sensitive,
	/// and native init runs afterwards whether or not anything matched.
	/// </summary>
	void ReadCommandlineArgs()
	{
		string[] args = Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "reset") {
				Debug.LogWarning ("Resetting playerprefs and settings!");
				PlayerPrefs.DeleteAll ();
				SaveGame.needsReset = true;
				PlayerPrefs.Save ();
			}

			if (args [i] == "disable_lightfx") {
				disableLightFX = true;
			}
		}

		Debug.Log ("Commandline: " + Environment.CommandLine);
		NativeInterface.DoNativeInit();
	}


	static GameState m_Singleton = null;
	/// <summary>
	/// Caches the first GameState found in the scene. A destroyed cached object compares equal to
	/// null under Unity's overloaded ==, so the search runs again; when none exists the result is
	/// null.
	/// </summary>
	public static GameState Instance()
	{
		if (m_Singleton==null)
		{
			m_Singleton = (GameState) FindObjectOfType(typeof(GameState));
		}

		return m_Singleton;

	}

	/// <summary>
	/// Volumes are stored as whole percentages. The float-to-int cast truncates, so 0.757 saves as
	/// 75 and loads back as 0.75. With save false the loaded percentages replace mOptions; with
	/// save true, SaveGame.Save follows.
	/// </summary>
	public void SerializeOptions(bool save)
	{
		int musicVolumePercent = (int)(mOptions.mMusicVolume * 100f);
		int sfxVolumePercent = (int)(mOptions.mSfXVolume * 100f);

		SaveGame.SerializeItem(ref musicVolumePercent, "opt_music_volume", save, 100);
		SaveGame.SerializeItem(ref sfxVolumePercent, "opt_sfx_volume", save, 100);

		if(!save)
		{
			mOptions.mMusicVolume = musicVolumePercent / 100f;
			mOptions.mSfXVolume = sfxVolumePercent / 100f;
		}
		
		if(save)
			SaveGame.Save(false);
	}

	/// <summary>
	/// Maps the pivot's z Euler angle linearly between mMinSunAngle and mMaxSunAngle; with bounds
	/// 10 and 190, an angle of 100 gives 0.5. Angles outside the bounds give values below 0 or
	/// above 1, and with no sun pivot the result is 0.
	/// </summary>
	public float GetRotationPct()
	{
		if(!sunPivot)
			return 0f;
		
		return (sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle)/ (mMaxSunAngle - mMinSunAngle);
	}

	public WorldSpawnManager SpawnManager()
	{
		return mSpawnManager;
	}

	/// <summary>
	/// Ends one frame after the sun pivot reports the sun has set, or right away when there is no
	/// pivot; it ends nothing itself. StartRound starts it by name so RoundEnd and NotifyPlayerDied
	/// can stop it by name.
	/// </summary>
	IEnumerator DoRoundProgressionSequence()
	{
		while(sunPivot && !sunPivot.SunIsSet())
			yield return null;

		yield return null;
	}

	/// <summary>
	/// Every state change passes through here. The HUD is always updated, while the music generator
	/// and GUI manager are updated only when they exist; RaceTheSunHUD.Instance() must already
	/// exist.
	/// </summary>
	void SetGameState(CurrentGameState state)
	{
		mCurrentState = state;
		RaceTheSunHUD.Instance().SetState(state);

		if(mMusicGenerator)
		{
			mMusicGenerator.SetGameState(state);
		}

		if(guiManager)
			guiManager.NotifyStateChange(state);
	
	}

	[System.NonSerialized]
	bool bPaused = false;
	/// <summary>
	/// Acts only when the value changes, so repeated calls with the same value do nothing. Pausing
	/// sets timeScale to 0 and pauses all audio, and the in-game pause screen is shown only while
	/// playing. Unpausing restores timeScale 1 and fires Pause_Deactivate only while playing.
	/// </summary>
	public void SetPaused(bool paused)
	{
		if(paused != bPaused)
		{
			bPaused = paused;

			if(mPlayer != null) {
				mPlayer.SetPaused(paused);
			}

			if(paused) {
				Time.timeScale = 0.0f;

				if (mCurrentState == CurrentGameState.GS_Playing) {
					NGUIManager.Instance().gameHUD.ActivatePause();
				}

				if(mPlayer != null) {
					NGUIManager.Instance().screen_Objectives.UpdateSelectedAbilities(mPlayer);
				}
			} else {
				Time.timeScale = 1.0f;

				if (mCurrentState == CurrentGameState.GS_Playing) {
					NGUIManager.ActivateCodeEvent("Pause_Deactivate");
				}
			}

			AudioListener.pause = paused;
		}
	}

	public void TogglePause()
	{
		SetPaused(!bPaused);
	}

	public void SetSystemOverlayActive(bool active)
	{
		Debug.Log("SetSystemOverlayActive: " + active);
	   
		// Activating always pauses. Deactivating unpauses unless the game is in play with a dialog
		// drawn, in which case play stays paused behind that dialog.
		bool shouldUnpauseTime = (mCurrentState == CurrentGameState.GS_Playing && NGUIManager.DrawingDialog());

		if(active == true || (active == false && shouldUnpauseTime == false)) {
			Instance().SetPaused(active);
		}

		if(!active) {
			NGUIManager.DeactivateStandardUIDialog();
		} else {
			NGUIManager.ActivateStandardUIDialog();
		}
	}

	public bool Paused()
	{
		return bPaused;
	}

	/// <summary>
	/// Instantiates and initialises the editor, then loads the override file when one is named. The
	/// state moves to GS_EditMode only if loading succeeds, and the result is returned to the
	/// caller.
	/// </summary>
	bool StartEditMode()
	{
		// create Editor object.
        Debug.Log("starting edit mode.");
		bool success = true;

		editor = ((GameObject)GameObject.Instantiate(editorPrefab.gameObject)).GetComponent<WorldEditor>();
		editor.Init();

		if (overrideParms != null && overrideParms.fileName != null) {
			success = editor.LoadWorldDef(overrideParms.fileName, overrideParms.filePath, overrideParms);
		}

		if (success) {
			SetGameState(CurrentGameState.GS_EditMode);
		}
		return success;
	}
	
	/// <summary>
	/// Destroys the editor and, by default, returns to the launch screen with the world browser in
	/// level-editor mode; pass false to stay where you are.
	/// </summary>
	public void EndEditMode(bool gotoLaunchScreen = true)
	{
		if(editor != null)
			Destroy(editor.gameObject);

		if (gotoLaunchScreen) {
			GotoLaunchScreen(false);
			NGUIManager.Instance().screen_Worlds.EnableScreenWithMode(WorldBrowseMode.LevelEditor);
		}
		
	}

	/// <summary>
	/// Removes the optimized scene object, the spawn manager, the world definition and any additive
	/// world scene, in that order. DestroyImmediate is used because Destroy is deferred to the end
	/// of the frame, and later checks in the same frame, such as StartRound's test of
	/// mSpawnManager, must see the objects gone. With no world loaded, every step finds its field
	/// empty and skips.
	/// </summary>
	public void CleanupWorld()
	{
        OptimizedScene optimizedScene = FindObjectOfType<OptimizedScene>();
        if (optimizedScene) {
            DestroyImmediate(optimizedScene.gameObject);
        }

		if(mSpawnManager)
		{
			mSpawnManager.CleanupWorld(true);
			DestroyImmediate(mSpawnManager.gameObject);
		}

		if (worldDef != null) {
			worldDef.Cleanup();
			worldDef = null;
		}

		if (loadedWorldSceneName != null) {
			SceneManager.UnloadScene(loadedWorldSceneName);
			loadedWorldSceneName = null;
		}
	}

	/// <summary>
	/// Ends any portal trip and the current world and stops the music. It then either opens the
	/// editor when overrideParms names a file, consuming the override, or shows the launch screen.
	/// forceRootScreen clears the remembered menu screen, and doTransitionFlash plays the intro
	/// fade.
	/// </summary>
	public void GotoLaunchScreen(bool doTransitionFlash, bool forceRootScreen = false)
	{
		portalSaveWorldState = null;
		inPortalWorld = false;
        returningFromPortalWorld = false;

		CleanupWorld();

		if(mMusicGenerator)
		{
			mMusicGenerator.StopAll();
		}

		if (overrideParms != null && overrideParms.fileName != null) {
			StartEditMode();
			overrideParms = null;
		} else {
			if(forceRootScreen)
				NGUIManager.returnToMenuActiveScreen = null;

			SetGameState(CurrentGameState.GS_LaunchScreen);
			if (doTransitionFlash) {
				RaceTheSunHUD.Instance().DoIntroFade();
			}
		}
		
		if (Platform.SupportsRichPresence()) {
			StartCoroutine(Platform.SetPresence("Menu"));
		}
	}

	public void NotifyReturnedToMainMenu()
	{

	}

	public void BetweenRoundRelayCheck()
	{

		
	}

    /// <summary>
    /// 60 × 1000 = 60,000 ms per minute, × 60 = 3,600,000 per hour, × 24 = 86,400,000 per day,
    /// which fits in an int and is widened to long on return.
    /// </summary>
    public static long MsPerDay() {
        int msPerMin = 60 * 1000;
        int msPerHour = msPerMin * 60;
        int msPerDay = msPerHour * 24;
        return msPerDay;
    }

	/// <summary>
	/// Stores the server info and derives state from it: the portal world data when the server
	/// sends one, the countdown base for GetWorldTimeLeftMS, the date code GetDateSeed returns, and
	/// the leaderboard daily index. UpdateTimeThread is stopped and restarted by name so each
	/// arrival leaves a single polling loop, and a portal level download starts every time.
	/// </summary>
	public void OnServerInfoReceived(CurrentServerInfo info)
	{
		serverInfo = info;

		if (info == null) {
			Debug.LogError("ServerInfo was null!");
		}

		if(serverInfo.portalWorld != null) {
			portalWorldData = serverInfo.portalWorld;
		}

		todaysWorldTimeLeftMS = serverInfo.dateTimeLeft;
		timeLeftFetchedTime = Time.time;
		DateCode = serverInfo.dateCode;

		NGUIManager.Instance ().BroadcastMessage ("OnServerDateUpdated", SendMessageOptions.DontRequireReceiver);

		Platform.SetLeaderboardDailyIndex(serverInfo.leaderboardIndex);

		StopCoroutine ("UpdateTimeThread");
		StartCoroutine ("UpdateTimeThread");

		StartCoroutine (Platform.DownloadPortalLevel ());

	}

	/// <summary>
	/// Returns -1 until server info has arrived; otherwise it returns the server's remaining
	/// milliseconds minus the time since the fetch. Example: 60,000 ms fetched 15.4 s ago gives
	/// (long)15.4 = 15, times 1000 = 15,000, so the result is 45,000.
	/// </summary>
	public long GetWorldTimeLeftMS() {
		long timeThroughCurrentSession = (long)(Time.time - timeLeftFetchedTime) * 1000;

		if (todaysWorldTimeLeftMS == -1)
			return -1;

		return todaysWorldTimeLeftMS - timeThroughCurrentSession;
	}
	
	/// <summary>
	/// Every 10 s this checks the countdown; once it goes negative it waits on a fresh server
	/// request, whose success handler restarts this loop. The -1 sentinel is skipped, so no request
	/// goes out before the first server info arrives.
	/// </summary>
	IEnumerator UpdateTimeThread() {
		while (true) {
			long timeLeft = GetWorldTimeLeftMS();

			if (timeLeft != -1 && timeLeft < 0) {
				yield return StartCoroutine(Platform.GetServerInfo( OnServerInfoReceived, OnServerInfoFailed));
			}

			yield return new WaitForSeconds(10f);
		}
	}
	
	public void OnServerInfoFailed(string message) {
		Debug.LogWarning("Couldnt' get server Info! Error: " + message);
	}
	
	void RoundEnd()
	{
		// The state check makes a second call during game over do nothing, so the player and sun
		// pivot each end the round once.
		if(mCurrentState != CurrentGameState.GS_GameOver)
		{
            SetGameState(CurrentGameState.GS_GameOver);
			mPlayer.EndRound();
			sunPivot.EndRound();

			StopCoroutine("DoRoundProgressionSequence");
		}
	}

	public void NotifyPlayerDied()
	{
		// Stopped here as well as in RoundEnd, so it ends even when the state is already game
		// over.
		StopCoroutine("DoRoundProgressionSequence");
        RoundEnd();
	}

	/// <summary>
	/// Prepares and begins play for worldDef, which must already be set; EnterGameModeDelayed sets
	/// it. The rest of the method depends on resetState, set below.
	/// </summary>
	public void StartRound(bool quickRestart = false)
	{
        introTitleText.text = worldDef.worldName;

		// Game variables never carry into a new round, portal-world rounds included.
		gameVars.Clear();

		// We initialize all game logic as-if in a non portal world first.
        QualitySettings.shadowDistance = shadowDistanceDefault;

		// resetState is false during a portal trip, so round stats, the multiplier and the session
		// round count carry over and the trip continues the same run. Entering a portal sets
		// inPortalWorld before loading, and the return sets returningFromPortalWorld, which stays
		// true until EnterGameMode's success callback runs after this method.
		bool resetState = (!inPortalWorld) && (!returningFromPortalWorld);

		if (resetState) {
			// Create Round Stats
			roundStats = new CurrentRoundStats();
			
			if (Debug.isDebugBuild) {
				Debug.Log("Reset Round Stats!");
			}
			
			roundStats.roundStartTime = Time.time;
		}

		// CleanupWorld destroys the spawn manager, so every newly loaded world gets a new one,
		// while a quick restart in the same world reuses it.
		if (!mSpawnManager) {
			mSpawnManager = ((GameObject)GameObject.Instantiate(mSpawnManagerPrefab.gameObject, Vector3.zero, Quaternion.identity)).GetComponent<WorldSpawnManager>();
		}

        // Reset Event State
        GameEventStateManager.Instance().Reset(worldDef, false);

		// The player exists only after the spawn manager starts the round, so mPlayer, the sun
		// pivot and anything that asks the player must come after this call.
		mSpawnManager.StartRound(worldDef);
        mPlayer = mSpawnManager.player;

		mSunPivot.SetPlayer (mPlayer);

		if (resetState) {
			mStatsLogic.ResetRound(mStats);
			// The player's starting multiplier seeds both the current and the maximum multiplier
			// and counts toward the MultiplierReached stat.
			int startingMultiplier = mPlayer.GetStartMultiplier();
			roundStats.multiplier = startingMultiplier;
			mStatsLogic.UpdateStat(mStats, PlayerStatType.MultiplierReached, startingMultiplier);
			roundStats.currentRoundMaxMultiplier = startingMultiplier;
		}

		sunPivot.ResetRound(worldDef);
        mPlayer.ResetHud();

		// RoundsPlayed is counted on every call, portal entry and return included, unlike
		// mRoundsPlayedThisSession below.
		mStatsLogic.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);

		RaceTheSunHUD.Instance().DoIntroFade();
		// Forces a garbage collection just before play starts.
		System.GC.Collect();

		this.primaryCamera.GetComponent<AudioSource> ().Stop ();
		mPlayer.MusicGenerator().StartRound();

		// The GameStart event runs before the state becomes GS_Playing.
		GameEventStateManager.Instance().ExecuteEvent("GameStart", scriptComponent);

		SetGameState(CurrentGameState.GS_Playing);

        if(resetState) {
			mRoundsPlayedThisSession ++;
        }

		sunPivot.BeginRound();

		// The intro title shows only when the round starts at stage 0, so a portal return to a
		// later region hides it.
		introTitleText.gameObject.SetActive(mSpawnManager.CurrentStage() == 0);
        Analytics.TrackEvent("Gameplay", "Started_Round");

		// Started by name. CountRoundTimePlayed has to start after the state becomes GS_Playing,
		// because its loop stops as soon as the state is anything else.
		StartCoroutine("CountRoundTimePlayed");

		StartCoroutine("DoRoundProgressionSequence");
	}

	/// <summary>
	/// Adds one SecondsPlayed per one-second wait while the state is GS_Playing; WaitForSeconds
	/// follows Time.timeScale, so pausing halts the count.
	/// </summary>
	private IEnumerator CountRoundTimePlayed()
	{
		while(Instance().mCurrentState == CurrentGameState.GS_Playing){
			yield return new WaitForSeconds(1);
			mStatsLogic.UpdateStat(mStats, PlayerStatType.SecondsPlayed, 1);
		}
	}
	
	public void NotifyPlayerRestart()
	{
		// Acts only after game over. In a portal world the master world is reloaded from its first
		// region with no overrides, and because returningFromPortalWorld is false there,
		// StartRound resets stats. Otherwise the same world restarts with a quick StartRound.
		if(mCurrentState == CurrentGameState.GS_GameOver) {

			if (overrideParms != null && Debug.isDebugBuild) {
				Debug.Log("Restarting with override parms: " + overrideParms.startStageIndex);
			}

			if (portalSaveWorldState != null) {
				if (Debug.isDebugBuild) {
					Debug.Log("Returning to world from portal: " + portalSaveWorldState.worldInfo.name);
				}

				inPortalWorld = false;
				CleanupWorld();
				overrideParms = null;

				WorldInfo info = portalSaveWorldState.worldInfo;
				portalSaveWorldState = null;
				EnterGameMode(info, null, null);

			} else {
				StartRound (true);
			}
		}
	}


	/// <summary>
	/// Starts loading asynchronously and returns at once; onSuccess runs after the round has
	/// started, and onFailed runs only when no world definition results.
	/// </summary>
	public void EnterGameMode(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccess, OnFinishLoading onFailed = null)
	{
		StartCoroutine(EnterGameModeDelayed(worldInfo, OverrideParms, onSuccess, onFailed));
	}

	/// <summary>
	/// Turns the ColorOverlay on the VR UI camera on or off; EnterGameModeDelayed enables it in VR
	/// while loading and disables it once loading ends.
	/// </summary>
	public void SetVRViewBlockEnabled(bool enabled)
	{
		ColorOverlay overlay = VRUICamera.GetComponent<ColorOverlay>();
		overlay.enabled = enabled;
	}

	IEnumerator EnterGameModeDelayed(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccess, OnFinishLoading onFailed = null)
	{
		float startTime = Time.realtimeSinceStartup;
		// Dialogs are skipped in VR and when starting past stage 0; for example, returning from a
		// portal entered at region 2 gives startStageIndex 3, so no loading dialog appears.
		bool showDialogs = !IsVRMode() && (OverrideParms == null || OverrideParms.startStageIndex == 0);

		if (showDialogs) {
			NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nLoading world file...", DialogType.NO_BUTTONS);
		}

		loadedWorldSceneName = null;

		if( IsVRMode() ){
			SetVRViewBlockEnabled(true);
		}

		// Two frames let the dialog or VR view block draw before loading stalls the frame.
		yield return null;
		yield return null;

        if(mStats == null)
        {
            Debug.LogWarning("GameState.mStats was null in EnterGameModeDelayed!");
        }

		// Stored in overrideParms, which GotoLaunchScreen, StartEditMode and NotifyPlayerRestart
		// read later.
		overrideParms = OverrideParms;

		Powerup.ResetAllPowerupsList();

		if (OverrideParms != null && Debug.isDebugBuild) {
			Debug.Log("Entering game mode with overrideParms. Region: " + OverrideParms.startStageIndex);
		}

		// The first entry into a world sets its browser key to 1 and marks the world list dirty.
		string saveKey = WorldBrowser.GetSaveKeyForLevel(worldInfo);
		if (SaveGame.GetInt(saveKey, 0) == 0) {
			NGUIManager.Instance().screen_Worlds.SetDirty();
			SaveGame.SetInt(saveKey, 1);
		}

		// True only for a built-in world whose file name contains Apocalypse.
		bPlayingApocalypseMode = (worldInfo.IsBuiltInWorld() && worldInfo.localFile.name.Contains("Apocalypse"));

        bool useOptimization = worldInfo.optimizedLoad;

        if(useOptimization == false) {
            // Load world from file
            WorldSaveData save = null;

            //custom server levels are already cached
            if (worldInfo.cachedWorldData != null) {
                save = worldInfo.cachedWorldData;
            } else {
                // Without cached data, the world file is read from the folder its WorldInfo names.
                save = WorldSaveLoad.LoadFromFile(worldInfo.localFile.name, false, worldInfo.localFile.folder, false);
            }

			if (showDialogs) {
	            NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nInitializing world...", DialogType.NO_BUTTONS);
			}

            yield return null; // allow 1 frame of diag drawing
            yield return null; // allow 1 frame of diag drawing
        
            // Post-processing runs on the loaded definition before it becomes worldDef.
            WorldSaveLoad.PostLoadWorldDef(save.worldDef, false);

            worldDef = save.worldDef;
        } else {
            // Optimized worlds use the definition preloaded at startup plus a scene with the same
            // name as the file.
            worldDef = preloadedWorldDefs[worldInfo.localFile.name];

            if (worldDef == null) {
            	Debug.LogError("Couldn't find precached worldDef for :" + worldInfo.localFile.name);
                yield break;
            }

            Debug.Log("Load optimized level");

            // Loaded additively so the current scene and its persistent objects stay; the
            // coroutine waits for completion and then one more frame before post-processing the
            // scene.
            AsyncOperation loader = SceneManager.LoadSceneAsync(worldInfo.localFile.name, LoadSceneMode.Additive);

            while (!loader.isDone) {
                yield return null;
            }
            yield return null;

            worldDef = WorldSaveLoad.PostLoadWorldScene(worldDef);

            // Remember this so we can purge it later
            loadedWorldSceneName = worldInfo.localFile.name;
        }

		SetVRViewBlockEnabled(false);
		NGUIManager.Instance().DialogClose();

        // currentMasterWorldInfo is replaced only outside portal worlds, so highscores and the
        // portal return keep pointing at the chosen world. GotoModeStart starts the round before
        // onSuccess runs.
        if(worldDef != null)
        {
			if (!inPortalWorld) {
				currentMasterWorldInfo = worldInfo;
			}
			GotoModeStart();

			if (onSuccess != null) {
				onSuccess();
			}

			// Rich presence is updated only for worlds entered outside a portal trip.
			if (!inPortalWorld && Platform.SupportsRichPresence()) {
				yield return StartCoroutine(Platform.SetPresence(worldInfo.localFile.name));
			}
        }
        else {
			if (onFailed != null) {
            	onFailed();
			}
        }
	}

	// Fills in save key strings, returning true when they are valid save keys
	public bool GetSaveKeysForLevel(WorldInfo worldInfo, out string alltime, out string daily)
	{
		// Only the three scoring modes have save keys. Other built-in worlds, non-built-in worlds
		// and a null worldInfo return false with both keys empty.
		bool validSaveKeys = true;
		alltime = string.Empty;
		daily = string.Empty;


        if (worldInfo != null && worldInfo.IsBuiltInWorld()) {
            switch (worldInfo.localFile.name) {
            case "Basic":
                alltime = "BasicHighscore";
                daily = "BasicDailyHighscore";
                break;
            case "Apocalypse":
                alltime = "ApocalypseHighscore";
                daily = "ApocalypseDailyHighscore";
                break;
            case "Labyrinth":
                alltime = "LabyrinthHighscore";
                daily = "LabyrinthDailyHighscore";
                break;
            default:
                validSaveKeys = false;
                break;
            }
		} else {
			validSaveKeys = false;
		}

		return validSaveKeys;
	} 

	/// <summary>
	/// Outside a portal trip it returns true and play continues. During a trip it starts the return
	/// sequence and returns false.
	/// </summary>
	public bool RegionClearedShouldContinue() {

		if (portalSaveWorldState != null) {
			StartCoroutine(ReturnFromPortalSequence());
			return false;

		}

		return true;
	}

	/// <summary>
	/// Sets returningFromPortalWorld first so the coming StartRound keeps round stats, and cleans
	/// the world up one second into a white fade. The master world resumes at the region after the
	/// one where the portal was entered, so region 2 resumes at 3, and the success callback clears
	/// the portal state once that round has started.
	/// </summary>
	IEnumerator ReturnFromPortalSequence() {
		returningFromPortalWorld = true;
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1f, 2f, 1f);
		yield return new WaitForSeconds(1f);
		CleanupWorld();

		GameEnvironmentOverride newOverRideParms = new GameEnvironmentOverride();
		newOverRideParms.startStageIndex = portalSaveWorldState.region + 1;
		inPortalWorld = false;

		mPlayer.hudObj.portalIndicatorObj.SetActive(false);

		EnterGameMode(portalSaveWorldState.worldInfo, newOverRideParms, () => {
			portalSaveWorldState = null;
			overrideParms = null;
			returningFromPortalWorld = false;
			if (Debug.isDebugBuild) {
				Debug.Log("Returned from portal complete");
			}
		}, () => {
			Debug.LogError("Couldn't return from portal world!!");
		});
	}

	public void GotoModeStart()
	{
		StartRound(false);
	}

	public void NotifyPlayerEditMode()
	{
		if(mCurrentState != CurrentGameState.GS_EditMode)
		{
			StartEditMode();
		}
	}


	public void EnterPortalWorld() {
		StartCoroutine(DoPortalWorldSequence());
	}

	IEnumerator DoPortalWorldSequence()
	{
		// Records where to come back to: the current stage and the master world.
		portalSaveWorldState = new SavedWorldState();
		portalSaveWorldState.region = mPlayer.Stage();
		portalSaveWorldState.worldInfo = currentMasterWorldInfo;
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1f, 20f, 0f, "worldtransition");
        // The camera root is detached from its parent before the world is cleaned up.
        primaryCameraRoot.parent = null;

		yield return new WaitForSeconds(1f);

		// The portal world starts at the same stage index as the region the player was in.
		overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region;

 		CleanupWorld();
		// Set after cleanup and before loading, so StartRound keeps round stats and
		// currentMasterWorldInfo stays on the chosen world.
		inPortalWorld = true;

		if (Debug.isDebugBuild) {
			Debug.Log("Entering portal world");
		}

		// A world from the platform is tried first; when none is available or it fails to load,
		// PortalWorldFailed falls back to a built-in portal world.
		WorldInfo portalWorldInfo = Platform.GetPortalLevelInfo();
		if (portalWorldInfo != null) {
			if (Debug.isDebugBuild) {
				Debug.Log("Entering portal world: " + portalWorldInfo.name);
			}
			
			Instance().EnterGameMode(portalWorldInfo, overrideParms, 
			              	() => {
								PortalWorldSucceeded();
							}, 
			              	() => {
								PortalWorldFailed("Portal world launch failed.");
							});
		} else {
			PortalWorldFailed("No workshop portal world info available");
		}


	}

	public void PortalWorldSucceeded() {

		StartCoroutine(EnteredPortalWorld());
	}

	/// <summary>
	/// Needs portalSaveWorldState, which DoPortalWorldSequence sets first. The fallback is picked
	/// by date seed; with five local portal worlds and seed 32, the index is 32 % 5 = 2, the
	/// Undersea entry.
	/// </summary>
	public void PortalWorldFailed(string failMessage) {
		Debug.Log("Couldn't load mod world: " + failMessage);

		overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region;

        int currentSeed = GameState.Instance().GetDateSeed();

		int index = currentSeed % mLocalPortalWorlds.Count;
		WorldInfo localPortal = mLocalPortalWorlds[index];

		EnterGameMode(localPortal, overrideParms, 
		              () => {
						StartCoroutine(EnteredPortalWorld());
					}, 
		              () => {
						Debug.LogWarning("Couldn't load local portal world!");
					});
	}
	
	/// <summary>
	/// Marks the run as having entered a portal, shows the world name and author for 3 s, then a
	/// short white fade hides the message and the portal indicator appears. Outside VR the
	/// transition fade is cancelled at the start; in VR it is cancelled only at the end. A missing
	/// name or author shows placeholder text.
	/// </summary>
	IEnumerator EnteredPortalWorld()
	{
		Debug.Log("Entered portal world.");
        roundStats.enteredPortal = true;

        if (!IsVRMode()) {
            RaceTheSunHUD.Instance().CancelScreenFade("worldtransition");
        }

		string worldName = worldDef.worldName != null ? worldDef.worldName : "Unnamed World";
		string author = worldDef.worldAuthor != null ? worldDef.worldAuthor : "Unknown Author";
		
		NGUIManager.Instance().UserWorldMsg_Activate(worldName, author);
		
		yield return new WaitForSeconds(3f);
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0.25f, 0.25f, 0.5f);
		
		yield return new WaitForSeconds(0.25f);
		
		NGUIManager.Instance().UserWorldMsg_Deactivate();
        
		mPlayer.hudObj.portalIndicatorObj.SetActive(true);

        if (IsVRMode()) {
            RaceTheSunHUD.Instance().CancelScreenFade("worldtransition");
        }
	}

	/// <summary>
	/// A FixedSeed of 0 or more wins. Otherwise the shared DateCode is used: the server's value
	/// once received, or else today's day of year cached on first use, so 1 February gives 32. The
	/// cached local value lasts until server info replaces it.
	/// </summary>
	public int GetDateSeed()
	{
		if(FixedSeed >= 0)
		{
			return FixedSeed;
		}

		if(DateCode == -1)
		{
			DateCode = DateTime.Now.DayOfYear;
		}
		return (int)DateCode;
		
	}

	public static string GetSkuCode()
	{
		return "drmfree";
	}


    /// <summary>
    /// Posts the game id and platform name (pc, mac or unknown) to the version service and compares
    /// the reply as a float against VersionString. Both are parsed with the invariant culture, so a
    /// locale that writes commas still reads 1.51; a reply of 1.6 is greater and sets
    /// bNewVersionAvailable. bFinishedVersionCheck is set once the request returns, even on an
    /// error.
    /// </summary>
    public IEnumerator CheckForGameUpdate() {
        var url = "http://cylelin.com/Backend/GetGameVersion.php";
        WWWForm form = new WWWForm();
        form.AddField("game", "rts");

        string platform = "unknown";
        switch (Application.platform) {
        case RuntimePlatform.WindowsPlayer:
            platform = "pc";
            break;
        case RuntimePlatform.OSXPlayer:
            platform = "mac";
            break;
        }
        form.AddField("platform", platform);

        WWW www = new WWW(url, form);

        yield return www;

        if (www.error == null) {
            float latestVersion, localVersion;
            if (float.TryParse(www.text, NumberStyles.Float, CultureInfo.InvariantCulture ,out latestVersion)) {
                if (float.Parse(VersionString, CultureInfo.InvariantCulture) < latestVersion) {
                    Debug.Log("New version available ...");
                    bNewVersionAvailable = true;
                } else {
                    Debug.Log("Playing latest version.");
                }
            } else {
                Debug.Log("Error parsing version string: " + VersionString);
            }
        }

        bFinishedVersionCheck = true;
    }

    /// <summary>
    /// Creates the generator only when a prefab is assigned and none exists yet; it is parented
    /// under persistentObjectRoot.
    /// </summary>
    void SpawnMusicGenerator()
    {
        if(mMusicGeneratorPrefab && !mMusicGenerator)
        {
            GameObject newGO = (GameObject)Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero, Quaternion.identity);
            mMusicGenerator = newGO.GetComponent<MusicGenerator>();
            mMusicGenerator.Init(); 
            newGO.transform.parent = persistentObjectRoot;
        }
    }

    public void ActivateLeaderboard(WorldInfo worldInfo)
    {
        StartCoroutine(NGUIManager.Instance().screen_Leaderboards.TryInitWithWorld(worldInfo));
    }


	/// <summary>
	/// Returns null for names not set since the last StartRound, because TryGetValue leaves the out
	/// value at its default.
	/// </summary>
	public object GetGameVar(string varName)
	{
		object result = null;
		gameVars.TryGetValue(varName, out result);
		return result;
	}

	/// <summary>
	/// Adds or replaces the value; values last until the next StartRound clears them.
	/// </summary>
	public void SetGameVar(string varName, object value)
	{
		gameVars[varName] = value;
	}

    /// <summary>
    /// Uses the master world, so rounds inside a portal world are judged by the chosen world's
    /// leaderboard setting.
    /// </summary>
    public bool ShouldSubmitHighscore() {
		return currentMasterWorldInfo != null && currentMasterWorldInfo.hasLeaderboards;
	}

    public bool IsBuiltInMode() {
		return currentMasterWorldInfo != null && currentMasterWorldInfo.IsBuiltInWorld();
	}

    public bool IsApocalypseMode() {
        return bPlayingApocalypseMode;
    }

    /// <summary>
    /// Static flag that only SetVREnabled changes.
    /// </summary>
    public static bool IsVRMode() {
        return isVRModeOn;
    }


    public void TryStartVR()
    {
        StartCoroutine(SetupVR());
    }
    IEnumerator SetupVR()
    {
        yield break;
    }

    /// <summary>
    /// Swaps between the GUI camera and the VR UI camera and shows or hides the rear-view block.
    /// Enabling also loads the VR control mode and forces the first-person camera; NGUICam must
    /// have been found during the load sequence.
    /// </summary>
    public void SetVREnabled(bool enabled)
    {
        if (enabled) {
            VRControls.LoadControlMode();
            isVRModeOn = true;

            NGUICam.GetComponent<Camera>().enabled = false;
            VRUICamera.SetActive(true);
            vrRearViewBlock.SetActive(true);
            currentCameraMode = CameraMode.FirstPerson;

        }
        else {
            isVRModeOn = false;
			NGUICam.GetComponent<Camera>().enabled = true;
			VRUICamera.SetActive(false);
            vrRearViewBlock.SetActive(false);
        }

    }
    
    /// <summary>
    /// Outside the editor the process is killed right after the platform shuts down, so nothing
    /// Unity would run after this handler gets to run.
    /// </summary>
    public void OnApplicationQuit()
    {
        Debug.Log("Quitting Race The Sun...");

        Platform.Shutdown();

		if (!Application.isEditor) {
	        Process.GetCurrentProcess().Kill();
		}
    }

    /// <summary>
    /// Builds the floating score markers for the current master world and passes them to
    /// OnComplete. The list holds the local all-time best from the save file, friends' daily scores
    /// when the platform has a friends list, and the local daily best taken from that leaderboard.
    /// </summary>
    public IEnumerator GetInWorldPlayerHighscores(Action<List<FloatingScoreData>> OnComplete)
    {
        WorldInfo worldInfo = currentMasterWorldInfo;
        List<FloatingScoreData> scoreData = new List<FloatingScoreData>();

        // Worlds without leaderboards get an empty list right away.
        if (!worldInfo.hasLeaderboards) {
            OnComplete(scoreData);
            yield break;
        }

        string alltime = StringManager.GetString("menuLeaderboard_AllTime");
        string today = StringManager.GetString("menuLeaderboard_Today");
        string personalBest = StringManager.GetString("score_PersonalBest");

        string lvlName = worldInfo.localFile.name;
        Int64 dailyScoreFromSaveFile = 0;
        Int64 allTimeScoreFromSaveFile = 0;
        Int64 dailyScore = 0;

        SaveGame.GetLocalScoresForLevel(lvlName, out dailyScoreFromSaveFile, out allTimeScoreFromSaveFile);

        if (allTimeScoreFromSaveFile > 0) {
            scoreData.Add(new FloatingScoreData {
                displayText = personalBest +  "(" + alltime + "): ",
                score = allTimeScoreFromSaveFile,
                isLocalUser = true,
                daily = false,
                onPass = () => { Instance().mPlayer.SetPlayerMessage("New all-time highscore!", 3, 10, true); }
            });
        };

        bool getLeaderboardScores = Platform.HasFriendsList();

        bool gotLeaderboardScores = false;

        if (getLeaderboardScores) {
            Platform.DownloadScores(
                worldInfo,
                LeaderboardType.Daily,
                0, 25, 
                LeaderboardFilter.Friends,
                (scores) => {

                    // The local user's own row in the friends' daily list becomes dailyScore
                    // instead of a marker; a score that fails to parse reads as 0.
                    for (int i = 0; i < scores.Count; i++) {
                        Hashtable result = scores[i];
                        Int64 friendScore; 
                        string friendName = (string)result["username"]; 
                        Int64.TryParse((string)result["score"], NumberStyles.Number, CultureInfo.InvariantCulture, out friendScore);

                        if (friendName == Platform.GetUsername()) {
                            dailyScore = friendScore;
                        } else {
                            FloatingScoreData friendData = new FloatingScoreData {
                                displayText = friendName + ": ",
                                score = friendScore,
                                isLocalUser = false,
                                daily = true
                            };

                            scoreData.Add(friendData);
                        }
                    }

                    gotLeaderboardScores = true;
                },
                (failString) => {
                    Debug.LogWarning("Failed to download scores for in world display: " + failString);
                    gotLeaderboardScores = true;
                });

            // Both the success and the failure callback set the flag, so the wait ends either way.
            while (!gotLeaderboardScores) {
                yield return null;
            }
        }

        // An all-time best of 8000 and a daily best of 3000 add both markers; a daily best of 8000
        // adds only the all-time one; no daily row leaves dailyScore at 0 and adds nothing.
        if (allTimeScoreFromSaveFile != dailyScore && dailyScore > 0) {
            scoreData.Add(new FloatingScoreData {  
                displayText = personalBest + "(" + today + "): ",
                score = dailyScore,
                isLocalUser = true, 
                daily = true,
                onPass = () => { Instance().mPlayer.SetPlayerMessage("New Daily highscore!", 3, 10, true); }
            });
        }

        OnComplete(scoreData);
    }

    /// <summary>
    /// Creates the Platform object under persistentObjectRoot with a DRMFreePlatform component,
    /// then calls Init through SendMessage, which reaches every component on that object that has
    /// an Init method.
    /// </summary>
    void InitPlatform()
    {
        GameObject platform = new GameObject("Platform");
        platform.transform.parent = this.persistentObjectRoot;

		Debug.Log ("Creating DRMFree platform.");
		platform.AddComponent<DRMFreePlatform>();
		platform.SendMessage("Init");
    }
    

    /// <summary>
    /// Each key press either advances along L, O, V, E or resets progress to 0. For example L, O, X
    /// resets, and so does L, L, because the second L is compared against O. Finishing the sequence
    /// runs LevelUpCheat and starts over.
    /// </summary>
    void CheckCheatCodeInput()
    {
        if (Input.anyKeyDown) {
            if (Input.GetKeyDown(levelUpCheat[levelupCheatProgress])) {
                levelupCheatProgress++;
            } else {
                levelupCheatProgress = 0;
            }

            if (levelupCheatProgress == levelUpCheat.Length) {
                LevelUpCheat();
                levelupCheatProgress = 0;
            }
        }
    }

    /// <summary>
    /// During play it forces the current objective to finish; on the options screen it forces a
    /// level-up; anywhere else it does nothing. The sound comes from the prefab at the saved
    /// ShipIndex, so that index must lie within mPlayerPrefab.
    /// </summary>
    void LevelUpCheat()
    {
        bool activateSound = false;
        
        if(mCurrentState == CurrentGameState.GS_Playing) {
            Debug.Log("finishing an objective!");
            mStatsLogic.ForceObjectiveFinish(mStats);
            activateSound = true;
        } else if (NGUIManager.Instance().screen_Options.gameObject.activeInHierarchy) {

            Debug.Log("Force levelup!");
            mStatsLogic.ForceLevelUp(mStats);
            activateSound = true;
        }

        if (activateSound) {
            int playerIndex = SaveGame.GetInt("ShipIndex", 0);
            mMusicGenerator.PlayOneShotFX(mPlayerPrefab[playerIndex].mTriLevelupSound, Camera.main.GetComponent<AudioSource>());
        }
    }



    /// <summary>
    /// Returns early when an initializer exists and is active in the hierarchy. Otherwise it loads
    /// the ParseInitializer prefab from Resources, instantiates it under persistentObjectRoot,
    /// enables revocable sessions and activates it. Any exception, such as a missing prefab, is
    /// logged as a warning and the load sequence goes on without Parse.
    /// </summary>
    public void InitParse() {
        if (ParseInitializer && ParseInitializer.activeInHierarchy) {
            return;
        }

        try {
            GameObject loadedAsset = Resources.Load<ParseInitializeBehaviour>("ParseInitializer").gameObject;

            ParseInitializer = GameObject.Instantiate(loadedAsset) as GameObject;
            ParseInitializer.transform.parent= persistentObjectRoot;

            ParseInitializeBehaviour behaviour = Instance().ParseInitializer.GetComponent<ParseInitializeBehaviour>();
            ParseUser.EnableRevocableSessionAsync();
            
            behaviour.gameObject.SetActive(true);
		} catch (Exception e) {
			Debug.LogWarning("Parse initialization caused exception: " + e.Message);
        }
    }

   
    public void NotifyDLCUpdated() {

		NGUIManager.Instance().NotifyDLCUpdated();
    }

    /// <summary>
    /// Swaps between ForceTouch and TouchArea; any other value is left as it is but still saved.
    /// The choice is saved at once, and SettingsLoaded reads it back at startup.
    /// </summary>
    public void ToggleIOSTouchControls()
    {        
        switch(currentIOSTouchMode) {
            case IOSTouchMode.ForceTouch:
                currentIOSTouchMode = IOSTouchMode.TouchArea;
                break;
            case IOSTouchMode.TouchArea:
                currentIOSTouchMode = IOSTouchMode.ForceTouch;
                break;
        }

        SaveGame.SetInt("IOSTouchMode", (int)currentIOSTouchMode);
        SaveGame.Save();
    }
}
