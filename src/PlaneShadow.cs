using UnityEngine;

/// <summary>
/// The ship's flat shadow on the ground, drawn by a renderer the spawn manager hands over when the
/// world shows its ground.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public MeshRenderer shadowRenderer;

	public bool IsSetup
	{
		get { return shadowRenderer != null; }
	}

	public void SetEnabled(bool on)
	{
		shadowRenderer.enabled = on;
	}
}
