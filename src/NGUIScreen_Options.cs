using UnityEngine;

/// <summary>
/// The options screen; GameState only asks whether it is open.
/// </summary>
public class NGUIScreen_Options : MonoBehaviour
{
}
