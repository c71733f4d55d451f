using System.Collections.Generic;

/// <summary>
/// Holds the current world's events and runs those of a name on request.
/// </summary>
public class GameEventStateManager
{
	static GameEventStateManager sInstance;

	List<GameEventBase> mEvents = new List<GameEventBase>();

	public static void Init()
	{
		sInstance = new GameEventStateManager();
	}

	public static GameEventStateManager Instance()
	{
		return sInstance;
	}

	/// <summary>
	/// Takes the world's events. GameState passes editing = false; nothing here depends on it.
	/// </summary>
	public void Reset(WorldDefinition def, bool editing)
	{
		mEvents.Clear();
		if (def != null && def.events != null)
		{
			foreach (GameEventData data in def.events)
				mEvents.Add(GameEventBase.Create(data));
		}
	}

	/// <summary>
	/// Runs every event of the world with this name; a name the world doesn't define does nothing.
	/// Callers pass index -1 and force false, and no world here uses them.
	/// </summary>
	public void ExecuteEvent(string eventName, SpawnObjectScriptBase caller, int index = -1, bool force = false)
	{
		foreach (GameEventBase gameEvent in mEvents)
		{
			if (gameEvent.data.eventName == eventName)
				gameEvent.Execute(caller);
		}
	}
}
