/*
 * Drives a thrust sprite's shader from the object's scale and time, passing size, inverse size, a
 * flicker phase and a scroll speed.
 */
using UnityEngine;

public class thrusttestscript : MonoBehaviour 
{	
	// Update is called once per frame
	void Update () 
	{
		float flickerspeed = 5.0f;
		
		// The fractional part of time × 25, so the flicker phase wraps 25 times a second.
		float flickerT = Time.time * flickerspeed;
		flickerT *= 5.0f;
		flickerT -= Mathf.Floor(flickerT);
		
		// Scroll speed
		float scrollT = Time.time * 0.25f;
		scrollT -= Mathf.Floor(scrollT);		
		// scrollT wraps every 4 s. For a scale of (2, 1), the speed ramps from 1.1 to 1.5.
		float scrollspeed = Mathf.Lerp(transform.localScale.x*0.5f+0.1f, transform.localScale.y*1.5f, scrollT );
		
		
		Material mat = GetComponent<SpriteRenderer>().material;
		mat.SetVector("_SizeInvSize", new Vector4(transform.localScale.x, transform.localScale.y, 1.0f/transform.localScale.x, 1.0f/transform.localScale.y));
		mat.SetVector("_CentreScrollTail", new Vector4(transform.localScale.x*0.5f, transform.localScale.x*0.5f, -flickerT, scrollspeed));
	}
}
