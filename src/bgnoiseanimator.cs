/*
 * Animates a sprite's background noise and tints it with named colours. Start makes its own copies
 * of both materials, and OnDestroy destroys those copies. Each frame chooses the warped or normal
 * copy from the game settings, feeds four phase-shifted sine waves into _NoiseBlend, and fades
 * from the previous tint to the named colour over one second. SetBaseColour starts a new fade from
 * whatever colour is currently showing.
 */
using UnityEngine;

public class bgnoiseanimator : MonoBehaviour {

	private string base_colour;
	private Color prev_base_colour;
	
	[System.Serializable]
	public class ColourConfig
	{
		public string name;
		public Color colour;
		
		public ColourConfig()
		{
			name = "name";
			colour = Color.white;
		}
		
		public ColourConfig(string _name, Color _colour)
		{
			name = _name;
			colour = _colour;
		}
	}
	
	public ColourConfig[] colours = 
	{
		new ColourConfig("default", Color.white)
	};
	
	public float noise_anim_speed = 2.0f;
	
	public Material normal_material;
	public Material warped_material;
	
	private Material normal_material_instance;
	private Material warped_material_instance;

	// Use this for initialization
	void Start () 
	{
		base_colour = "default";
		prev_base_colour = GetColour(base_colour);
		base_colour_interp = 1.0f;
		
		normal_material_instance = new Material(normal_material);
		warped_material_instance = new Material(warped_material);
		sprite_renderer = GetComponent<SpriteRenderer>();
	}

	void OnDestroy()
	{
		Destroy(normal_material_instance);
		Destroy(warped_material_instance);
	}

	float base_colour_interp = 1.0f;

	private SpriteRenderer sprite_renderer;

	// Update is called once per frame
	void Update () 
	{
		bool enable_warp = game.Instance.enable_warp_effects && game.Instance.use_warp_shader;
		sprite_renderer.material = enable_warp ? warped_material_instance : normal_material_instance;
		
		float noise_speed = noise_anim_speed;
		float noise_start = 0.0f;
		// A quarter-period shift between channels: at time 0 the sines are 0, 1, 0, −1, which the
		// remap below turns into 0.5, 1, 0.5, 0.
		float noise_spacing = Mathf.PI*0.5f;
		
		Vector4 noise_blend = new Vector4(	Mathf.Sin(Time.time * noise_speed + noise_start + noise_spacing*0), 
											Mathf.Sin(Time.time * noise_speed + noise_start + noise_spacing*1),
											Mathf.Sin(Time.time * noise_speed + noise_start + noise_spacing*2),
											Mathf.Sin(Time.time * noise_speed + noise_start + noise_spacing*3));
											
		noise_blend = (noise_blend + Vector4.one)*0.5f;
		
		GetComponent<SpriteRenderer>().material.SetVector("_NoiseBlend", noise_blend);
		
		// Rises by frame time and caps at 1, so a fade takes one second.
		base_colour_interp = Mathf.Min(base_colour_interp + Time.deltaTime, 1.0f);
		
		GetComponent<SpriteRenderer>().color = CalcCurrentColor();
	}
	
	Color GetColour(string col_name)
	{
		// The first entry with a matching name wins. An unknown name gives white.
		for(int i=0; i<colours.Length; ++i)
		{
			if (colours[i].name == col_name)
			{
				return colours[i].colour;
			}
		}
		
		return Color.white;
	}
	
	Color CalcCurrentColor()
	{
		return Color.Lerp(prev_base_colour, GetColour(base_colour), base_colour_interp);
	}
	
	public void SetBaseColour(string col_name)
	{
		if (base_colour == col_name)
			return;
		// Captures the mid-fade colour, so switching during a fade starts from what is on screen
		// rather than jumping. Asking for the current name again does nothing.
		prev_base_colour = CalcCurrentColor();
		base_colour = col_name;
		base_colour_interp = 0.0f;
	}
}
