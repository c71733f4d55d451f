/*
 * Tints each rendered camera frame by passing the chosen color to the effect material's _Color
 * property and blitting source to destination through it.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Color Adjustments/Color Overlay")]
public class ColorOverlay : ImageEffectBase {
	public Color color;

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		material.SetColor("_Color", color);
		Graphics.Blit(source, destination, material);
	}
}
