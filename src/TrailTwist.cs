using UnityEngine;

/// <summary>
/// How far the ship's trail twists as it rolls; Player sets it from the roll speed.
/// </summary>
public class TrailTwist : MonoBehaviour
{
	public float twistValue;
}
