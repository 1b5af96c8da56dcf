using UnityEngine;

public class BlackHoleGfx : MonoBehaviour 
{
	SpriteRenderer			sprite_renderer;
	Material				sprite_material;
	
	public float speed = 2;
	float pos = 0;

	void OnEnable () 
	{
		sprite_renderer = GetComponent<SpriteRenderer>();
		sprite_material = sprite_renderer.material;
	}

	// Update is called once per frame
	void Update () 
	{
		// Keeps the phase in [0, 1), so the angle cycles through 0 to PI.
		pos += speed * Time.deltaTime;
		pos -= Mathf.Floor(pos);

		sprite_material.SetFloat("_Angle", pos *Mathf.PI);
	}
}
