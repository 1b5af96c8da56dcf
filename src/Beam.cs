/*
 * Draws a 2D beam from m_start to m_end as two quads rebuilt every frame: a noise-shaded core and
 * a wider lighting quad on the "BGProjection" layer. A three-state machine of Idle, Charging and
 * Discharging sets thickness and brightness. Charging moves m_charge toward 1 and samples the
 * charge curves. Discharging plays the discharge curves, scaled by the peaks captured when
 * discharge began, then returns to Idle. Callers start with BeginCharging and end with Discharge,
 * and ChangeState handles sounds and resets the state timer; it also runs in edit mode with a
 * capped time step.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class Beam : MonoBehaviour
{
 /// <summary>
 /// Default rate used when BeginCharging is passed 0; m_charge gains this much per second, so 1
 /// fills the beam in one second.
 /// </summary>
 public float m_charge_per_second = 1;
 /// <summary>
 /// Seconds the discharge animation lasts before the beam returns to Idle.
 /// </summary>
 public float m_discharge_time = 1;
 public float m_visual_thickness_boost = 1;
 /// <summary>
 /// Multiplier on the half-width of the lighting quad relative to the core quad.
 /// </summary>
 public float m_lighting_thickness_scale = 2;
 public Material m_material;
 public Material m_lighting_material;
 public Color m_lighting_color = Color.red;
 public float m_noise_frequency = 0.25f;
 public float m_noise_speed = 2.0f;
 public float m_noise_persistance = 0.5f;
 public float m_noise_lacunarity = 4;
 public float m_edge_boundary = 0.2f;
 public float m_maximum_thickness = 10.0f;
 public float m_maximum_brightness = 1.0f;
 /// <summary>
 /// Charge curves are sampled with m_charge in 0..1 and scaled by the maximum thickness and
 /// brightness.
 /// </summary>
 public AnimationCurve m_charge_thickness_curve = AnimationCurve.EaseInOut(0, 0, 1, 1.0f);
 public AnimationCurve m_charge_brightness_curve = AnimationCurve.EaseInOut(0, 0, 1, 1.0f);
 /// <summary>
 /// Discharge curves are sampled with normalized discharge time and scaled by the peaks captured at
 /// discharge.
 /// </summary>
 public AnimationCurve m_discharge_thickness_curve = AnimationCurve.EaseInOut(0, 1.0f, 1, 0);
 public AnimationCurve m_discharge_brightness_curve = AnimationCurve.EaseInOut(0, 1.0f, 1, 0);
 public Vector2 m_start;
 public Vector2 m_end;
 /// <summary>
 /// Charge progress in 0..1, reset to 0 on entering Idle or Charging.
 /// </summary>
 public float m_charge;
 /// <summary>
 /// When set, reaching full charge discharges at once and destroys the GameObject 10 seconds later.
 /// </summary>
 public bool m_auto_discharge;
 /// <summary>
 /// Offset added to each sound enum value to pick its per-level variant.
 /// </summary>
 public int m_level;
 private EState m_state = EState.Idle;
 private float m_state_timer;
 /// <summary>
 /// Realtime of the previous edit-mode Update, used to derive dt when not playing.
 /// </summary>
 private float m_editor_last_update;
 private float m_peak_thickness;
 private float m_peak_brightness;
 private float m_current_charge_per_second;
 private float m_animation_time;
 private Mesh m_mesh;
 private Mesh m_lighting_mesh;
 private SFX.Handle m_charge_loop;
 
 enum EState {
  Idle,
  Charging,
  Discharging,
 }
 
 /// <summary>
 /// Returns thickness without m_visual_thickness_boost: the curve value for the current charge
 /// while charging, and the fixed peak, not the shrinking value, while discharging.
 /// </summary>
 public float GetThickness() {
  switch (m_state) {
  case EState.Idle: return 0;
  case EState.Charging: 
   float t, b; 
   SampleChargeCurves(m_charge, out t, out b); 
   return t;
  case EState.Discharging: return m_peak_thickness;
  }
  return 0;
 }
 
 private void SampleChargeCurves(float charge, out float thickness, out float brightness) {
  thickness = m_charge_thickness_curve.Evaluate(charge) * m_maximum_thickness;
  brightness = m_charge_brightness_curve.Evaluate(charge) * m_maximum_brightness;
 }
 
 private void SampleDischargeCurves(float charge, out float thickness, out float brightness) {
  thickness = m_discharge_thickness_curve.Evaluate(charge) * m_peak_thickness;
  brightness = m_discharge_brightness_curve.Evaluate(charge) * m_peak_brightness;
 }
 
 /// <summary>
 /// Calling this while already charging restarts from zero charge and replays the start and loop
 /// sounds.
 /// </summary>
 public void BeginCharging(float charge_per_second = 0) {
  if (charge_per_second != 0) {
   m_current_charge_per_second = charge_per_second;
  } else {
   m_current_charge_per_second = m_charge_per_second;
  }
  ChangeState(EState.Charging);
 }
 
 /// <summary>
 /// From Idle the charge is 0, so the peaks become the charge curves' values at 0.
 /// </summary>
 public void Discharge() {
  ChangeState(EState.Discharging);
 }
 
 private void Start() {
  m_mesh = new Mesh();
  m_mesh.MarkDynamic();
  m_lighting_mesh = new Mesh();
  m_lighting_mesh.MarkDynamic();
  m_charge = 0;
  m_animation_time = 0;
 }
 
 private void OnDestroy() {
  DestroyImmediate(m_mesh);
  DestroyImmediate(m_lighting_mesh);
 }
 
 private void OnDisable() {
  SFX.Destroy(m_charge_loop);
 }
 
 /// <summary>
 /// Runs the old state's exit step, resets the timer, then runs the new state's entry step.
 /// </summary>
 void ChangeState(EState new_state) {
  switch(m_state) {
  case EState.Idle:
   break;
  case EState.Charging:
   SFX.Destroy(m_charge_loop);
   break;
  case EState.Discharging:
   break;
  }
  m_state = new_state;
  m_state_timer = 0;
  switch (m_state) {
  case EState.Idle:
   m_charge = 0;
   m_animation_time = 0;
   break;
  case EState.Charging:
   SFX.Play(ESound.LIGHTWELL_SOUND_BEAM_CHARGE_START + m_level, 0, SFX.EPlayFlags.NONE, -1.0f);
   m_charge_loop = SFX.Play(ESound.LIGHTWELL_SOUND_BEAM_CHARGE_LOOP + m_level, 0, SFX.EPlayFlags.LOOP, -1.0f);
   m_animation_time = 0;
   m_charge = 0;
   break;
  case EState.Discharging:
   // An early release below full charge discharges silently.
   if (m_charge >= 1.0f) {
    SFX.Play(ESound.LIGHTWELL_SOUND_BEAM_DISCHARGE + m_level, 0, SFX.EPlayFlags.NONE, 0.05f);
   }
   // The discharge curves multiply by these peaks, so they must be captured before the next
   // Update.
   SampleChargeCurves(m_charge, out m_peak_thickness, out m_peak_brightness);
   break;
  }
 }
 
 public void Update() {
  float dt = 0;
  if (Application.isPlaying) {
   dt = Time.deltaTime;
  } else {
   // Editor updates are irregular, so the gap is capped at 1/60 s; a 0.5 s pause advances only
   // about 0.0167 s.
   dt = Mathf.Min(Time.realtimeSinceStartup - m_editor_last_update, 1.0f/60.0f);
   m_editor_last_update = Time.realtimeSinceStartup;
  }
  m_state_timer += dt;
  m_animation_time += dt;
  float thickness = 0;
  float brighness = 0;
  
  switch (m_state) {
  case EState.Idle:
   thickness = 0;
   brighness = 0;
   break;
  case EState.Charging:
   SFX.MovePitchTowards(m_charge_loop, 2, dt);
   // MoveTowards lands exactly on 1, which lets the equality test below fire.
   m_charge = Mathf.MoveTowards(m_charge, 1, dt*m_current_charge_per_second);
   SampleChargeCurves(m_charge, out thickness, out brighness);
   if (m_auto_discharge && m_charge == 1.0f) {
    Discharge();
    Destroy(gameObject, 10.0f);
   }
   break;
  case EState.Discharging:
   // Example: with m_discharge_time 2 and timer 0.5, the curves are sampled at 0.25.
   SampleDischargeCurves(Mathf.Clamp01(m_state_timer / m_discharge_time), out thickness, out brighness);
   if (m_state_timer >= m_discharge_time) {
    ChangeState(EState.Idle);
   }
   break;
  }
  // The boost affects only drawn geometry, not GetThickness.
  thickness *= m_visual_thickness_boost;
  
  Debug.DrawLine(m_start, m_end, Color.white);
  List<Vector3> verts = new List<Vector3>(4);
  List<Vector2> uvs = new List<Vector2>(4);
  int[] indices = new int[6];
  // Each vertex sits thickness to either side of the line, so the full width is thickness*2,
  // matching _BeamSize.x; equal endpoints give a zero direction and a collapsed quad.
  Vector2 dir = (m_end - m_start).normalized;
  Vector2 normal = new Vector2(-dir.y, dir.x);
  verts.Add(m_start - normal * (thickness));
  verts.Add(m_start + normal * (thickness));
  verts.Add(m_end - normal * (thickness));
  verts.Add(m_end + normal * (thickness));
  // U runs across the beam, V along it from start to end.
  uvs.Add(new Vector2(0,0));
  uvs.Add(new Vector2(1,0));
  uvs.Add(new Vector2(0,1));
  uvs.Add(new Vector2(1,1));
  // Two triangles, (2,0,1) and (2,1,3), share the 2-1 diagonal.
  indices[0] = 2;
  indices[1] = 0;
  indices[2] = 1;
  indices[3] = 2;
  indices[4] = 1;
  indices[5] = 3;
  if (m_mesh != null) {
   m_mesh.SetVertices(verts);
   m_mesh.SetIndices(indices, MeshTopology.Triangles, 0);
   m_mesh.SetUVs(0, uvs);
   // A per-draw property block lets beams share one material with different values.
   MaterialPropertyBlock block = new MaterialPropertyBlock();
   block.SetFloat("_Brightness", brighness);
   block.SetVector("_BeamSize", new Vector4(thickness * 2, (m_end - m_start).magnitude,0 ,0));
   block.SetFloat("_AnimationTime", m_animation_time);
   block.SetFloat("_NoiseFrequency", m_noise_frequency);
   block.SetFloat("_NoiseSpeed", m_noise_speed);
   block.SetFloat("_EdgeBoundary", m_edge_boundary);
   block.SetFloat("_NoisePersistance", m_noise_persistance);
   block.SetFloat("_NoiseLacunarity", m_noise_lacunarity);
   Graphics.DrawMesh(m_mesh, Vector3.zero, Quaternion.identity, m_material, gameObject.layer, null, 0, block);
  }
  // The lighting quad reuses the same UVs and indices; only the vertices are rebuilt wider.
  verts.Clear();
  verts.Add(m_start - normal * thickness * m_lighting_thickness_scale);
  verts.Add(m_start + normal * thickness * m_lighting_thickness_scale);
  verts.Add(m_end - normal * thickness * m_lighting_thickness_scale);
  verts.Add(m_end + normal * thickness * m_lighting_thickness_scale);
  if (m_lighting_mesh != null) {
   m_lighting_mesh.SetVertices(verts);
   m_lighting_mesh.SetIndices(indices, MeshTopology.Triangles, 0);
   m_lighting_mesh.SetUVs(0, uvs);
   MaterialPropertyBlock block = new MaterialPropertyBlock();
   Color c = m_lighting_color;
   // Brightness fades the lighting through alpha only.
   c.a *= brighness;
   block.SetColor("_Color", c);
   Graphics.DrawMesh(m_lighting_mesh, Vector3.zero, Quaternion.identity, m_lighting_material, LayerMask.NameToLayer("BGProjection"), null, 0, block);
  }
 }
}
