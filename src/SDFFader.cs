/*
 * Fades, greys and thins every sprite and UI image that uses the Custom/sdfrgb shader, under this
 * object and under the target objects. Awake walks each hierarchy recursively and records the
 * starting distances, white strength and colour of each material. Update moves the current grey,
 * fade and alpha toward their targets at speed units per second. ApplyFades then rewrites the
 * shader properties as scaled copies of the recorded starting values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SDFFader : MonoBehaviour
{
	[System.Serializable]
	public class Element
	{
		public Material mat;
		public float initial_min_dist;
		public float initial_max_dist;
		public float initial_white_strength;
		public Color initial_colour;
	}
	public List<Element> elements;

	public GameObject[] targets;

	public bool include_this = true;

	public float target_grey = 0f;
	public float current_grey = 0f;

	public bool fade_thickness = true;
	public float target_fade = 1f;
	public float current_fade = 1f;

	public float target_alpha = 1f;
	public float current_alpha = 1f;

	public float speed = 2f;

	private void Update()
	{
		// MoveTowards never overshoots; at speed 2, a change from 1 to 0 takes half a second.
		current_grey = Mathf.MoveTowards( current_grey, target_grey, speed*Time.deltaTime );

		current_fade = Mathf.MoveTowards( current_fade, target_fade, speed*Time.deltaTime );
		current_alpha = Mathf.MoveTowards( current_alpha, target_alpha, speed*Time.deltaTime );

		ApplyFades();
	}

	void Awake()
	{
		// The list is rebuilt here, so anything assigned in the inspector is replaced.
		elements = new List<Element>();
		if ( include_this )
		{
			GatherElements( transform );
		}
		if ( targets != null )
		{
			for ( int i=0; i<targets.Length; i++ )
			{
				if ( targets[i] != null )
				{
					GatherElements( targets[i].transform );
				}
			}
		}

		// Applied once at startup so the first rendered frame already shows the current values.
		ApplyFades();
	}

	void GatherElements( Transform t )
	{
		SpriteRenderer rend = t.GetComponent<SpriteRenderer>();
		// Renderer.material hands back this renderer's own material instance, so the changes below
		// stay local to it.
		if ( ( rend != null )&&( rend.material.shader.name == "Custom/sdfrgb" ) )
		{
			Element elem = new Element();
			elem.mat = rend.material;
			elem.initial_min_dist = elem.mat.GetFloat("_MinDist");
			elem.initial_max_dist = elem.mat.GetFloat("_MaxDist");
			elem.initial_white_strength = elem.mat.GetFloat("_WhiteStrength");
			elem.initial_colour = elem.mat.GetColor("_Color");
			elements.Add( elem );
		}

		Image img = t.GetComponent<Image>();
		if ( ( img != null )&&( img.material.shader.name == "Custom/sdfrgb" ) )
		{
			img.material = Instantiate( img.material );//don't use the shared material
			Element elem = new Element();
			elem.mat = img.material;
			elem.initial_min_dist = elem.mat.GetFloat("_MinDist");
			elem.initial_max_dist = elem.mat.GetFloat("_MaxDist");
			elem.initial_white_strength = elem.mat.GetFloat("_WhiteStrength");
			elem.initial_colour = elem.mat.GetColor("_Color");
			elements.Add( elem );
		}

		// Children are visited depth-first, so the whole subtree under each root is gathered.
		for ( int i=0; i<t.childCount; i++ )
		{
			GatherElements( t.GetChild( i ) );
		}
	}
	void ApplyFades()
	{
		for ( int i=0; i<elements.Count; i++ )
		{
			// Values are always scaled from the recorded originals, so repeated calls don't
			// compound; a fade of 0.5 halves the original distances every time.
			float dist_factor = fade_thickness ? current_fade : 1f;
			elements[i].mat.SetFloat( "_MinDist", elements[i].initial_min_dist * dist_factor );
			elements[i].mat.SetFloat( "_MaxDist", elements[i].initial_max_dist * dist_factor );
			// White strength follows current_fade even when fade_thickness is off.
			elements[i].mat.SetFloat( "_WhiteStrength", elements[i].initial_white_strength * current_fade );
			elements[i].mat.SetFloat ( "_Grey", current_grey );

			Color col = elements[i].initial_colour;
			// Only alpha is scaled; the colour keeps its recorded RGB.
			col.a *= current_alpha;
			elements[i].mat.SetColor( "_Color", col );
		}
	}
}
