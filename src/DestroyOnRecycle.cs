/*
 * When the pool recycles this object, it runs the base recycle handling and then destroys the game
 * object immediately.
 */
using UnityEngine;

public class DestroyOnRecycle : SpawnObjectScriptBase {

    public override bool IsDynamic() { return true; }

    public override void RecycledIntoPool()
    {
        base.RecycledIntoPool();
        DestroyImmediate(gameObject);
    }
}
