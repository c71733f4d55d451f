/*
 * Starts the shared frame counter when enabled and writes its current frames-per-second value into
 * the label every frame.
 */
using UnityEngine;

public class FPS_Display : MonoBehaviour {
	FPSCounter counter;
	public UILabel display;

	void OnEnable() {
		counter = FPSCounter.Instance ();
		counter.StartFPSMeasurement ();
	}

	void Update() {
		int fps = counter.fpsCurrent;
		display.text = fps.ToString();
	}
}
