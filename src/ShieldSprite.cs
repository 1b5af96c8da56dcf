/*
 * Feeds a shield shader a cycling noise vector, a strength set from outside and a smoothed pulse,
 * once per render call; ExecuteInEditMode lets it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShieldSprite : MonoBehaviour {
	SpriteRenderer spriterenderer;

	public float strength = 1;
	public float pulseGrowRate = 3f;
	public float pulseFadeRate = 1f;
	private float pulse = 0;
	private float pulse_fade = 0.0f;

	// Use this for initialization
	void Start () {

	}
	/// <summary>
	/// Distance between a and b on a loop of length 1, doubled to 0..1, then smoothstepped into
	/// 0.25..1: a 0 and b 0.9 wrap to 0.1, double to 0.2, and give about 0.33.
	/// </summary>
	float Dist(float a, float b) {
		while(Mathf.Abs(a - b) > 0.5f) {
			if(a > b) {
				a -= 1;
			} else {
				a += 1;
			}

		}
		float dist = Mathf.Abs(a - b) *2;
	
		return Mathf.SmoothStep(0.25f,1f,dist);
	
	}
	public void Pulse() {
		// Each call adds 1 up to 4, so repeated pulses last longer, while the shader and GetPulse
		// see the value clamped to 1.
		pulse = Mathf.Min(pulse + 1, 4.0f);
	}
	void OnRenderObject () {
		if(spriterenderer == null) {
			spriterenderer = this.GetComponent<SpriteRenderer>();
		}
		MaterialPropertyBlock block = new MaterialPropertyBlock ();
		spriterenderer.GetPropertyBlock (block);
		float t = 2.0f;

		// The phase repeats twice a second, and the three channels are offset from it by thirds.
		float s = Time.realtimeSinceStartup * t;
		s -= Mathf.Floor (s);
		float x = 0;
		float y = 0.33333333f;
		float z = 0.6666666666f;

		x = Dist (x, s);
		y = Dist (y, s);
		z = Dist (z, s);

		Vector4 col = Vector4.zero;
		col.x = x;
		col.y = y;
		col.z = z;
		col = Vector4.Normalize (col);
		// The w channel is a phase in 0..1 that repeats every 20 seconds.
		col.w = Time.realtimeSinceStartup * 0.05f;
		col.w -= Mathf.Floor (col.w);
        float delta = Time.deltaTime;
		if(pulse > 0)
			pulse = Mathf.MoveTowards (pulse, 0, pulseFadeRate * delta);
		
		// pulse_fade eases towards pulse, so the visible pulse rises smoothly even though Pulse
		// jumps by whole steps.
		pulse_fade = Mathf.Lerp (pulse_fade, pulse, pulseGrowRate * delta);


		block.SetVector ("_Noise", col);
		block.SetFloat ("_Strength", strength);
		block.SetFloat ("_Pulse", Mathf.Clamp01 (pulse_fade));
		spriterenderer.SetPropertyBlock (block);
	}

	public float GetPulse() {
		return Mathf.Clamp01(pulse_fade);
	}
}
