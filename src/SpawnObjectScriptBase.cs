using UnityEngine;

/// <summary>
/// Base of the scripts on spawned objects; MovementManager moves them through moveInstanceParms.
/// </summary>
public class SpawnObjectScriptBase : MonoBehaviour
{
	[System.NonSerialized]
	public MovementManager.MovementInstance moveInstanceParms;
	public float radius;

	Transform mMyTransform;
	public Transform myTransform
	{
		get
		{
			if (mMyTransform == null)
				mMyTransform = transform;
			return mMyTransform;
		}
	}

	public virtual bool IsDynamic() { return false; }

	/// <summary>
	/// Stops the object's movement; MovementManager drops the stopped instance on its next update.
	/// </summary>
	public virtual void RecycledIntoPool()
	{
		if (moveInstanceParms != null)
		{
			moveInstanceParms.moving = false;
			moveInstanceParms.rotating = false;
			moveInstanceParms = null;
		}
	}
}
