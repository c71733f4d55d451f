using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The singleton MovementManager manages movement behavior & timing of all SpawnObjectScriptBase objects (and any scripts that inherit from that 
/// and use its MovementInstance structure).
/// </summary>
public class MovementManager : MonoBehaviour
{
    /// <summary>
    /// Looked up once in init(); init() must run before any other call that reads it.
    /// </summary>
    private static GameState gameState;		//// This is cached for optimization purposes
	
    private static float currentTime;
    private static int currentFrame;
    /// <summary>
    /// Round-robin cursor into activeMovements that carries over between frames, so a capped frame
    /// resumes where the last one stopped.
    /// </summary>
    private static int nextUpdateIndex;

    /// <summary>
    /// Pooled record holding one object's movement and rotation together; a single instance can
    /// move, rotate, or both.
    /// </summary>
    public class MovementInstance
    {
		// Rotation
        public RotateObjectParameters rotateParms;

		public Vector3			moveStartOffsetPos = Vector3.zero;
		public Quaternion		rotateStart = Quaternion.identity;

		// Position - Slow
		public MoveObjectParameters	movementParms;
		public SpawnObjectScriptBase movingObject;
		public Transform		moveTargetTransform;
		public Vector3			targetPosition;
		public float			moveTimeLeft;
		public bool				moving;
		public Vector3			velocity;

		public float			rotateTimeLeft;
		public Quaternion		targetRotation;
		public Transform		rotateTargetTransform;
		public int				rotationUniqueID;

		public int 				movementUniqueID;
        public bool				rotating;
		/// <summary>
		/// Time of this instance's last update; each step advances by currentTime minus this, so
		/// throttled instances catch up on the time they skipped.
		/// </summary>
		public float			lastUpdateTime = 0;
        public int				nextUpdateFrame = 0;

		// Ordered list of active movements
		public LinkedListNode<MovementInstance> activeListNode;
    }

	// Early allocation of MoveInstance objects
	private static int NUM_MOVEMENTS = 350;
	/// <summary>
	/// Filled by init(); if it runs dry, new instances are allocated and returned here on cleanup,
	/// so the pool can grow past NUM_MOVEMENTS.
	/// </summary>
	private static Stack<MovementInstance> movementParmsPool = new Stack<MovementInstance>(NUM_MOVEMENTS);

	// Active Moves
	private static List<MovementInstance> activeMovements = new List<MovementInstance>(NUM_MOVEMENTS);


	// IDs used to make sure associated move object is still active. 
	private static int movementCurrentID = 0;
	/// <summary>
	/// Incremented on every start and never reset, so a stale ID never matches a newer rotation.
	/// </summary>
	private static int rotate_CurrentID = 0;

    /// <summary>
    /// Must run once before any movement starts; running it again pushes another NUM_MOVEMENTS
    /// instances into the pool.
    /// </summary>
    public static void init()
    {
		for (int i=0;i<NUM_MOVEMENTS;i++)
		{
			movementParmsPool.Push (new MovementInstance());
		}

		gameState = GameState.Instance ();
    }

    /// <summary>
    /// Starts or retargets a move toward target plus offset; reuses the object's current instance,
    /// so a running rotation continues alongside it.
    /// </summary>
    public static MovementInstance StartMovement(SpawnObjectScriptBase moveObject, GameObject target, MoveObjectParameters movementParms)
    {
        MovementInstance moveInstance = GetAndScheduleMovementInstance(moveObject);

		moveInstance.movementParms = movementParms;
		moveInstance.movementUniqueID = movementCurrentID++;

		// Store valeus that are more efficient to cache
		Transform t = moveObject.myTransform;
		Vector3 offset = movementParms.offset.ToVector ();
		OffsetSpace offsetSpace =  movementParms.targetOffsetSpace;
		Vector3 currentLocalPos = t.localPosition;
		GameObject moveTargetGo = target;
		Vector3 moveStartOffsetPos = currentLocalPos;
		moveInstance.moveTargetTransform = moveTargetGo.transform;
        // Targeting the object itself means moving by the offset from where it stands, so the
        // start offset stays in local space.
        bool startingAtOwnPosition = moveTargetGo && moveTargetGo == moveObject.gameObject;
        if (!startingAtOwnPosition)
            moveStartOffsetPos = (currentLocalPos - moveInstance.moveTargetTransform.localPosition);


		float timeLeft = movementParms.Interpolate_Time;
		moveInstance.moveTimeLeft = timeLeft;
		moveInstance.moveStartOffsetPos = moveStartOffsetPos;
		moveInstance.velocity = Vector3.zero;
        moveInstance.targetPosition = CalcTargetPosWorld(moveInstance.moveTargetTransform, offset, offsetSpace);

        // adjust for parent transform
        if (t.parent)
        {
            // Moving is done on localPosition, so the world-space target is converted into the
            // parent's space.
            moveInstance.targetPosition = t.parent.transform.InverseTransformPoint(moveInstance.targetPosition);
        }

		// A zero or negative time snaps at once, except for Accelerate, which ignores
		// Interpolate_Time and always runs frame by frame.
		if (movementParms.Interpolate_Time <= 0 && movementParms.moveType != MoveObjectType.Accelerate)
        {
            t.localPosition = moveInstance.targetPosition;
            moveInstance.moving = false;
        }
        else
            moveInstance.moving = true;

        return moveInstance;
    }

    /// <summary>
    /// Given an already occupied movableObject, graps a MoveInstance from the pool or allocates a new one and then inserts into the active movements list.
    /// If the existing object already has a move instance it is passed back.
    /// </summary>
    private static MovementInstance GetAndScheduleMovementInstance(SpawnObjectScriptBase moveObject)
    {
		// A new instance is taken when the object has none, or when its cached instance was
		// recycled to another object.
		if (moveObject.moveInstanceParms == null || 
			moveObject.moveInstanceParms.movingObject != moveObject)
		{
            moveObject.moveInstanceParms = GetAMovementInstance();
            activeMovements.Add(moveObject.moveInstanceParms);		// Add to movements to be updated

			// track moving instance's object
			moveObject.moveInstanceParms.movingObject = moveObject;

            // Without this, the first step would measure elapsed time from a stale time and jump.
            moveObject.moveInstanceParms.lastUpdateTime = currentTime;
		}

        return moveObject.moveInstanceParms;
    }


    private static MovementInstance GetAMovementInstance()
    {
		if (MovementManager.movementParmsPool.Count > 0)
		{
			return MovementManager.movementParmsPool.Pop();
		}
		else
		{
			if (Debug.isDebugBuild && Application.isEditor)
			{
				Debug.LogWarning ("Spawning MoveInstance at runtime! Are you leaking something?");
			}

			return new MovementManager.MovementInstance();
		}
    }


	// Calc target based on parameters
	public static Vector3 CalcTargetPosWorld(Transform targetObj, Vector3 offset, OffsetSpace targetOffsetSpace)
	{
        // A destroyed Unity object compares false here, so a vanished target falls back to the raw
        // offset as a world position.
        if (targetObj)
        {
            if (targetOffsetSpace == OffsetSpace.Local)
            {
                // move relative to orientation
                return targetObj.position + targetObj.TransformDirection(offset);		// local positions will be worked out subsequently
            }
            else
                return targetObj.position + offset;		// global offsets
        }

		// target is null. default to world offset
        return offset;
	}

    /// <summary>
    /// Uses the target's localRotation, so the result only makes sense when both objects share a
    /// parent space.
    /// </summary>
    public static Quaternion CalcTargetRotation(Transform targetObj, Quaternion offsetRot)
    {
        if (targetObj)
            return targetObj.localRotation * offsetRot;
        else
            return offsetRot;
    }


	private static void UpdateFacingRotation(MoveObjectParameters moveParms, Vector3 velocity, Transform movingTransforms)
	{
		// The magnitude threshold of 1 keeps near-still objects from spinning on jittery velocity.
		if (moveParms.faceMovementDirection && velocity.magnitude > 1)
		{
			movingTransforms.LookAt (movingTransforms.position + (velocity*10f), Vector3.up);
		}
	}

	/// <summary>
	/// Advances the position by the time since this instance's last update, which may span several
	/// throttled frames.
	/// </summary>
	private static void UpdateLocation(MovementInstance instance)
	{
		Transform movingTransform = instance.movingObject.myTransform;
		Transform targetTransform = instance.moveTargetTransform;
		Vector3 offset =  instance.movementParms.offset.ToVector();
		OffsetSpace offsetSpace = instance.movementParms.targetOffsetSpace;
        bool startingAtOwnPosition = targetTransform && targetTransform == movingTransform;
		float TOT_Time = instance.movementParms.Interpolate_Time;
		bool hasParent = movingTransform.parent != null;
		float frameTime = currentTime - instance.lastUpdateTime;

		if (instance.movementParms.moveType != MoveObjectType.Accelerate)
		{
			// Normal MovementManager
			if (instance.moveTimeLeft > 0)
			{
				instance.moveTimeLeft = Mathf.Max(0,instance.moveTimeLeft-frameTime);

				Vector3 previousDestination = movingTransform.localPosition;

				Vector3 moveStartOffsetPos = instance.moveStartOffsetPos;
                if (targetTransform && targetTransform != movingTransform)
					moveStartOffsetPos = targetTransform.localPosition + instance.moveStartOffsetPos;

				if (!startingAtOwnPosition)
				{
					instance.targetPosition = CalcTargetPosWorld(targetTransform, offset, offsetSpace);

					// adjust for parent
					if (hasParent)
						instance.targetPosition = movingTransform.parent.transform.InverseTransformPoint(instance.targetPosition);
				}

				// Progress from 0 to 1; with TOT_Time at 2 and 0.5 left, lerp is 0.75 before
				// easing.
				float lerp = (TOT_Time-instance.moveTimeLeft)/TOT_Time;
				switch(instance.movementParms.moveType)
				{
				case MoveObjectType.Interpolate_Smooth:
					lerp = Mathf.SmoothStep (0, 1, lerp);
					break;
				case MoveObjectType.Interpolate_EaseIn:
					lerp = GameEventBase.EaseInSine (lerp);
					break;
				case MoveObjectType.Ineterpolate_EaseInSteep:
					lerp = GameEventBase.EaseInQuadratic (lerp);
					break;
				}
				instance.movingObject.myTransform.localPosition = Vector3.Lerp(moveStartOffsetPos, instance.targetPosition, lerp);

				// track velocity
				if (frameTime > 0)
				{
					Vector3 currentVelocity = (movingTransform.localPosition - previousDestination) / frameTime;

					// damped for stability
					float cachedLerp = frameTime * 5f;
					instance.velocity = (instance.velocity * (1f-cachedLerp)) + (currentVelocity * cachedLerp);	// damped for stability

					UpdateFacingRotation (instance.movementParms, instance.velocity, movingTransform);	// use velocity to update facing direction
				}

                instance.moving = instance.moveTimeLeft > 0;
			}
		}
		else
		{
			// Custom Acceleration
			instance.targetPosition = CalcTargetPosWorld(targetTransform, offset, offsetSpace);
			if (hasParent)
				instance.targetPosition = movingTransform.parent.transform.InverseTransformPoint(instance.targetPosition);

			// Within 1 unit of the target the object snaps and stops, so the integration cannot
			// orbit it.
			Vector3 distance = instance.targetPosition - movingTransform.localPosition;
			if (distance.magnitude < 1f)
			{
				// Close enough. Snap.
				instance.movingObject.myTransform.localPosition = instance.targetPosition;
				instance.moving = false;
			}
			else
			{
				// accelerate
				instance.velocity += (distance.normalized * instance.movementParms.Acceleration) * frameTime;
				if (instance.velocity.magnitude > instance.movementParms.Accelerate_MaxSpeed)
					instance.velocity = instance.velocity.normalized * instance.movementParms.Accelerate_MaxSpeed;

                // integrate
				instance.movingObject.myTransform.localPosition = movingTransform.localPosition + (instance.velocity*frameTime);

				UpdateFacingRotation (instance.movementParms, instance.velocity, movingTransform);
			}
		}
	}

    /// <summary>
    /// Begin a rotation for a 'rotateObject'. Will look towards target. 
    /// </summary>
    /// <param name="rotateObject"></param>
    /// <param name="targetTransform"></param>
    /// <returns></returns>
    public static MovementInstance StartRotation(SpawnObjectScriptBase rotateObject, Transform targetTransform, RotateObjectParameters rotateParms)
    {
		MovementInstance result = GetAndScheduleMovementInstance(rotateObject);
		result.rotateParms = rotateParms;
		result.rotationUniqueID = rotate_CurrentID++;

		// Store frequently accessed items
		Transform rotatingTransform = rotateObject.myTransform;
		Quaternion currentLocalRotation = rotatingTransform.localRotation;
		bool rotatingMySelf = targetTransform == rotatingTransform;

		// Store values prior to executing rotation
		Quaternion offsetRot = Quaternion.Euler (rotateParms.rotationOffset.ToVector ());
        Quaternion targetRot = CalcTargetRotation(targetTransform, offsetRot);

        // setup frame by frame update
		float timeLeft = rotateParms.Interpolate_Time;
		result.rotateTimeLeft = timeLeft;
        result.rotateStart = currentLocalRotation;
        result.targetRotation = targetRot;
        result.rotateTargetTransform = targetTransform;

        // A zero or negative time snaps to the target rotation, and the instance is dropped on the
        // next update.
        if (timeLeft <= 0)
        {
            rotatingTransform.localRotation = targetRot;
            result.rotating = false;
        }
        else
        {
            result.rotating = true;
        }

        return result;
    }

	/// <summary>
	/// Returns identity when no time is left, so the caller only applies it while rotating is true.
	/// </summary>
	private static void UpdateRotation(MovementInstance instance, out Quaternion resultLocalRotation)
	{
		resultLocalRotation = Quaternion.identity;
		if (instance.rotateTimeLeft > 0)
        {
			// Calc the offset's quaternion
			Quaternion offsetRot = Quaternion.Euler (instance.rotateParms.rotationOffset.ToVector ());

			// Calc delta time
			float deltaTime = currentTime - instance.lastUpdateTime;

            // Cache member access
			float totalTime = instance.rotateParms.Interpolate_Time;

			// Decrement total time
			instance.rotateTimeLeft = Mathf.Max(0,instance.rotateTimeLeft-deltaTime);
			// A self-target keeps the rotation fixed when it starts, because the live local
			// rotation would shift every frame.
			bool targetingSelf = instance.rotateTargetTransform == instance.movingObject.myTransform;

			// Update target
			if (!targetingSelf)
				instance.targetRotation = CalcTargetRotation(instance.rotateTargetTransform, offsetRot);

			// Calc lerp value (visual progress)
			float lerpVal = (totalTime - instance.rotateTimeLeft) / totalTime;
			switch (instance.rotateParms.moveType)
			{
			case MoveObjectType.Interpolate_Smooth:
				lerpVal = Mathf.SmoothStep(0, 1, lerpVal);
				break;
			case MoveObjectType.Interpolate_EaseIn:
				lerpVal = GameEventBase.EaseInSine (lerpVal);
				break;
			case MoveObjectType.Ineterpolate_EaseInSteep:
				lerpVal = GameEventBase.EaseInQuadratic (lerpVal);
				break;
			}

			resultLocalRotation = Quaternion.Lerp(instance.rotateStart, instance.targetRotation, lerpVal);

            instance.rotating = instance.rotateTimeLeft > 0;
        }
	}

    /// <summary>
    /// Called by GameState every frame, iterate over any active movements and update over an allotted period of
    /// time.
    /// </summary>
    public static void UpdateAll()
    {
		// At most 250 instances advance per frame; the rest wait and resume next frame from
		// nextUpdateIndex.
		int MAX_ADVANCED = 250;
		currentTime = Time.timeSinceLevelLoad;
		currentFrame = Time.frameCount;

		// Supress optimized movement when player is far back in level
		bool optimizePostUpdate = false;
		float playerPosX = 0;
		WorldSpawnManager spawnManager = null;
		// Distance throttling only turns on when there are more active movements than one frame
		// can update.
		if (GameState.Instance().mPlayer && activeMovements.Count > MAX_ADVANCED)
		{
			optimizePostUpdate = true;
			playerPosX = GameState.Instance().mPlayer.transform.position.x;
			spawnManager = GameState.Instance().spawnManager;
		}


		// An empty list gives a Clamp range of 0 to -1; the loop below never reads an index in
		// that case.
		nextUpdateIndex = Mathf.Clamp (nextUpdateIndex, 0, activeMovements.Count - 1);
		int szUpdated = 0;		// count updated movements
		int szExamined = 0;		// count examined objects

		if (Debug.isDebugBuild)
		{
			if (activeMovements.Count > 300)
				Debug.LogWarning("active movements: " + activeMovements.Count);
		}

		int countBeforeUpdate = activeMovements.Count;
		// szExamined stops the loop after one pass over the list as it was on entry, even when
		// most instances are skipped.
		while (activeMovements.Count>0 && szUpdated < MAX_ADVANCED && szExamined < countBeforeUpdate)
		{
			// Get the next move instance
			MovementInstance instance = activeMovements[nextUpdateIndex];
			SpawnObjectScriptBase movingObject = instance.movingObject;
			bool anyMovementStillActive = instance.moving || instance.rotating;

			// Advance it if it's still active _AND_ it is still in the active movements list for the object it belongs to
			//	if it's still active, it will evaulate to the object's moveInstanceParms, if it doesnt, the object
			//	has a newer movement instance, and this one is orphaned.
			if (anyMovementStillActive && movingObject && movingObject.moveInstanceParms==instance 
				&& movingObject.gameObject.activeInHierarchy)
			{
				// Only update after frame timer has elapsed
				if (instance.nextUpdateFrame <= currentFrame)
				{
					szUpdated++;

					// Update Closer Objects Every Frame
					if(instance.moving)	// Update Position
					{
						UpdateLocation(instance);
					}
					if(instance.rotating)	// Update Rotation
					{
						Quaternion updatedRotation = Quaternion.identity;		// will be populated below.
						UpdateRotation(instance, out updatedRotation);
						instance.movingObject.myTransform.localRotation = updatedRotation;
					}

					// Without optimizePostUpdate, playerPosX stays 0 and framesToWait stays 0, so
					// this value is not used.
					float distBehindPlayer = instance.movingObject.myTransform.position.x - playerPosX;
					int framesToWait = 0;

					// Slow updating FAR object when player is far along in level. (Saves ~1ms with 300 srew bolts progressing along level)
					if (optimizePostUpdate)
					{
						if (!spawnManager.ObjectIsRelevantToPlayer(instance.movingObject.myTransform.position, instance.movingObject.radius))
							framesToWait = 5;
						else
						{
							if (distBehindPlayer > 1500)
								framesToWait = 4;
							else if (distBehindPlayer > 1000)
								framesToWait = 3;
							else if (distBehindPlayer > 800)
								framesToWait = 2;
						}
					}

					instance.nextUpdateFrame = currentFrame + framesToWait;
					instance.lastUpdateTime = currentTime;
				}
			}
			else
			{
				// Object has been destroyed or instance has been orphaned; unflag the instance and remove it.
				instance.moving = false;
				instance.rotating = false;
			}

			// If it's stopped moving, clean up
			if (!instance.moving && !instance.rotating)
			{
				activeMovements.RemoveAt(nextUpdateIndex);
				// Removal shifts later items down one place; stepping back keeps the next item
				// from being skipped.
				--nextUpdateIndex;		// Will be incremented before loop continues or ends

				// NULL the object's move instance only if the still-animating instance parmeters belong to it.
				if(instance.movingObject)
				{
					instance.movingObject.moveInstanceParms = null;
				}

				instance.movingObject = null;

				instance.movementUniqueID = -1;
				instance.rotationUniqueID = -1;

				movementParmsPool.Push(instance);
			}

			// Advance Index
			++nextUpdateIndex;
			++szExamined;
			if (nextUpdateIndex >= activeMovements.Count)
				nextUpdateIndex = 0;
        }
	}


	/// <summary>
	/// Cleanup: Dismiss all active movements. Called when scene unloads.
	/// </summary>
	public static void Cleanup()
	{
		// Cleanup runs from the back, so each RemoveAt avoids shifting the rest of the list.
		while (activeMovements.Count>0)
		{
			MovementInstance instance = activeMovements[activeMovements.Count-1];

			instance.movingObject = null;
			instance.moving = false;
			instance.rotating = false;
			instance.movementUniqueID = -1;
			instance.rotationUniqueID = -1;

			movementParmsPool.Push(instance);
			activeMovements.RemoveAt(activeMovements.Count-1);
		}

		nextUpdateIndex = 0;
	}
}
