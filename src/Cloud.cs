/*
 * Notifies the player when the player's collider enters this cloud's trigger, then ignores further
 * contacts for three seconds before it can register another hit.
 */
using UnityEngine;
using System.Collections;

public class Cloud : SpawnObjectScriptBase {
    public override bool IsDynamic() { return true; }
    bool hit = false;
    WaitForSeconds resetCollisionTime = new WaitForSeconds(3.0f);

    void OnTriggerEnter(Collider other){
        Player player = GameState.Instance ().mPlayer;
        if (!hit && other == player.GetComponent<Collider> ()) {
            hit = true;
            GameState.Instance ().mPlayer.NotifyHitCloud ();
            StartCoroutine (ResetCloudCollision ());
        }
    }

    IEnumerator ResetCloudCollision(){
        yield return resetCollisionTime;
        hit = false;
    }

    /// <summary>
    /// Clearing the flag here means a cloud disabled during its cooldown can register a hit again
    /// once it is enabled.
    /// </summary>
    void OnDisable() { hit = false; }
}
