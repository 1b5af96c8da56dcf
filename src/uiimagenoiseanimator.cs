/*
 * Gives the Image its own material copy so shared materials stay untouched, then each frame writes
 * four sine waves a quarter period apart, remapped to 0..noise_scale, into _NoiseBlend.
 */
using UnityEngine;
using UnityEngine.UI;

public class uiimagenoiseanimator : MonoBehaviour {
 public float noise_anim_speed = 2.0f;
 public float noise_scale = 1.0f;
 private Image image;
 private Material mat;
 void Start () {
  image = GetComponent<Image>();
  mat = Instantiate(image.material);
  image.material = mat;
 }
 void Update () {
  float s = noise_anim_speed;
  float phase = 0;
  float phase_shift = Mathf.PI / 2.0f;
  Vector4 v = new Vector4(
   Mathf.Sin(Time.time * s + phase + phase_shift * 0),
   Mathf.Sin(Time.time * s + phase + phase_shift * 1),
   Mathf.Sin(Time.time * s + phase + phase_shift * 2),
   Mathf.Sin(Time.time * s + phase + phase_shift * 3));
  // Maps -1..1 to 0..noise_scale; sin 1 gives noise_scale, sin -1 gives 0.
  v = (v + Vector4.one) * 0.5f * noise_scale;
  mat.SetVector("_NoiseBlend", v);
 }
}
