/*
 * On the first pre-render, renders every listed camera once and disables it; after that, renders
 * one camera per frame, cycling through them.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class EffectCamerasUpdate : MonoBehaviour {

	public Camera[] cameras;
	public int      idx;

	private void  Start() {
		idx = -1;
	}

	private void OnPreRender() {
		if ( idx == -1 ) {
			for (int cs = 0; cs < cameras.Length; cs++) {
				cameras[cs].Render();
				cameras[cs].enabled = false;
			}
			idx = 0;
		} else if ( cameras.Length > 0 ) {
			cameras[idx].Render();
			// Wraps back to 0 after the last camera.
			idx = (idx + 1) % cameras.Length;
		}
	}

}
