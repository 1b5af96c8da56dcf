using UnityEngine;

[ExecuteInEditMode]
public class GameCamera : MonoBehaviour
{
	public float game_area_size = 0;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		Camera cam = GetComponent<Camera>();

		if( game_area_size > 0 )
		{
			// The camera is placed so half the field of view spans game_area_size. For example, a
			// 60 degree FOV gives a distance of about 1.73 times the size.
			float half_fov = cam.fieldOfView * Mathf.Deg2Rad * 0.5f;
			float distance = game_area_size / Mathf.Tan( half_fov );		
			
			// The far plane is set to twice the distance so the whole area stays inside the clip
			// range.
			cam.farClipPlane = distance * 2;
			
			transform.position = new Vector3( 0, game_area_size, -distance );
		}
	}
}
