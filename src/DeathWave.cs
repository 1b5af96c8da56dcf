/*
 * Plays a one-shot expanding ring that kills every enemy and frees every enemy bullet inside its
 * circle while it grows over length seconds. It then fades the material's bloom and warp to zero
 * over fade seconds and destroys itself.
 */
using UnityEngine;

public class DeathWave : MonoBehaviour
{
	public float end_scale = 70.0f;
	public float length = 1.0f;
	public float fade = 1.0f;
	public float bloom = 1.5f;
	public float warp = 2.0f;

	public float start_scale;

	float start_time;
	MeshRenderer mesh_renderer;

	public AudioClip audio;

	void OnEnable()
	{
		start_time = Time.time;
		mesh_renderer = transform.GetChild(0).GetComponent<MeshRenderer>();

		SFX.PlayGameClip(audio, 0.0f);
	}

	void Update()
	{
		float t = Time.time - start_time;

		if (t < length)
		{
			float scale = Mathf.Lerp(start_scale, end_scale, t / length);
			transform.localScale = new Vector3(scale, scale, 1.0f);

			mesh_renderer.material.SetFloat("_Bloom", bloom);
			mesh_renderer.material.SetFloat("_Warp", warp);

			// The overlap radius is half the scale, so the kill circle grows with the visual.
			Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, scale * 0.5f, LayerMask.GetMask("Enemy"));
			foreach (Collider2D col in colliders)
			{
				col.GetComponent<enemy>().Die(true);
			}
			
			Collider2D[] bullet_colliders = Physics2D.OverlapCircleAll(transform.position, scale * 0.5f, LayerMask.GetMask("EnemyBullet"));
			foreach (Collider2D col in bullet_colliders)
			{
				Pools.Free (col.gameObject);
			}
		}
		else
		{
			// Only the expansion phase kills; with length 1 and fade 1, t = 1.5 sets bloom to
			// half.
			t -= length;

			if (t < fade)
			{
				mesh_renderer.material.SetFloat("_Bloom", Mathf.Lerp(bloom, 0.0f, t / fade));
				mesh_renderer.material.SetFloat("_Warp", Mathf.Lerp(warp, 0.0f, t / fade));
			}
			else
			{
				Object.Destroy(gameObject);
			}
		}
	}
}
