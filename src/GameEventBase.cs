using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A world event of a world file (GameEventData), run by GameEventStateManager.ExecuteEvent.
/// </summary>
public class GameEventBase
{
	public GameEventData data;

	public static float EaseInSine(float t)
	{
		return 1f - (float)Math.Cos(t * Math.PI * 0.5);
	}

	public static float EaseInQuadratic(float t)
	{
		return t * t;
	}

	public static GameEventBase Create(GameEventData data)
	{
		GameEventBase result = data.kind == GameEventKind.Move ? (GameEventBase)new MoveObjectEvent() : new RotateObjectEvent();
		result.data = data;
		return result;
	}

	public virtual void Execute(SpawnObjectScriptBase caller)
	{
	}

	/// <summary>
	/// The spawned objects named by data.target, or the caller when no target is named.
	/// </summary>
	protected List<SpawnObjectScriptBase> Targets(SpawnObjectScriptBase caller)
	{
		List<SpawnObjectScriptBase> result = new List<SpawnObjectScriptBase>();
		WorldSpawnManager spawnManager = GameState.Instance().spawnManager;
		if (string.IsNullOrEmpty(data.target))
		{
			if (caller)
				result.Add(caller);
		}
		else if (spawnManager)
		{
			foreach (GameObject obj in spawnManager.FindSpawned(data.target))
				result.Add(obj.GetComponent<SpawnObjectScriptBase>());
		}
		return result;
	}
}

/// <summary>
/// Moves each target by data.move.offset from where it stands: the movement's target is a marker
/// left at its start (cleared with the round), so target plus offset is a fixed end point.
/// </summary>
public class MoveObjectEvent : GameEventBase
{
	public override void Execute(SpawnObjectScriptBase caller)
	{
		foreach (SpawnObjectScriptBase target in Targets(caller))
		{
			GameObject start = new GameObject("MoveStart");
			start.transform.position = target.transform.position;
			start.transform.rotation = target.transform.rotation;
			GameState.Instance().spawnManager.AddRoundCleanupObj(start);
			MovementManager.StartMovement(target, start, data.move);
		}
	}
}

/// <summary>Turns each target by data.rotate.rotationOffset from its current rotation.</summary>
public class RotateObjectEvent : GameEventBase
{
	public override void Execute(SpawnObjectScriptBase caller)
	{
		foreach (SpawnObjectScriptBase target in Targets(caller))
			MovementManager.StartRotation(target, target.myTransform, data.rotate);
	}
}
