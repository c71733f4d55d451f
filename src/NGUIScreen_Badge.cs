using UnityEngine;

/// <summary>
/// The badge (decal) screen; its helper puts a decal texture on a ship's projector material.
/// </summary>
public class NGUIScreen_Badge : MonoBehaviour
{
	public static void SetDecalToMaterial(Material mat, Texture decal)
	{
		// Projector shaders read their image from "_ShadowTex".
		mat.SetTexture("_ShadowTex", decal);
	}
}
