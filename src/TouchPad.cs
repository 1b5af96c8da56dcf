/*
 * Filters each frame's touches down to those usable for gameplay and exposes them through a static
 * instance. Update copies Input.touches into current_touches, keeps last frame's non-Ended valid
 * touches in prev_valid_touches, then rebuilds valid_touches from touches that are neither over a
 * UI object nor Canceled or Ended. Callers read the first num_touches entries of touches, since
 * later entries hold stale data. Start must find an EventSystem before Update runs, because Update
 * queries it. OnGUI draws the raw and filtered lists when showDebug is set.
 */
using UnityEngine;

public class TouchPad : MonoBehaviour
{
	public static TouchPad instance = null;

	private bool _showDebug = false;
	public struct TPTouch
	{
		public Touch raw;
		public Vector2 position;
		public TouchPhase phase;
		public int fingerId;
		public bool pointerOver;

		public Vector3 world_position
		{
			get
			{
				// Intersects the camera ray with the z = 0 plane: with an origin z of -10 and a
				// direction z of 0.5, the direction is scaled by 20 to reach z = 0.
				Ray ray = Camera.main.ScreenPointToRay( position );
				return ray.origin + ray.direction * ((0.0f-ray.origin.z)/ray.direction.z);
			}
		}
	}
	/// <summary>
	/// Each array holds 16 entries, and touch_pointer_over[i] belongs to current_touches[i] of the
	/// same frame.
	/// </summary>
	bool[] touch_pointer_over = new bool[ 16 ];
	TPTouch[] current_touches = new TPTouch[ 16 ];
	TPTouch[] prev_valid_touches = new TPTouch[ 16 ];
	TPTouch[] valid_touches = new TPTouch[ 16 ];

	UnityEngine.EventSystems.EventSystem evsys;
	UnityEngine.EventSystems.TouchInputModule touchinput;
	bool pointer_over;
	int current_num_touches;

	int prev_num_valid_touches;
	int num_valid_touches;

	// Public API
	public bool showDebug
	{
		get
		{
			return _showDebug;
		}
		set
		{
			_showDebug = value;
		}
	}
	public TPTouch[] touches
	{
		get
		{
			// The internal array is returned, not a copy, so only indices below num_touches are
			// current.
			return valid_touches;
		}
	}
	public int num_touches
	{
		get
		{
			return num_valid_touches;
		}
	}

	bool fixed_fake_touch;
	int fixed_fake_touch_frames;
	Vector3 fixed_fake_touch_pos;

	void Start()
	{
		instance = this;
		evsys = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
	}

	void Update()
	{
		// This default-pointer result is only shown in the debug overlay.
		pointer_over = evsys.IsPointerOverGameObject();
		current_num_touches = Input.touchCount;

		for( int i = 0; i < current_num_touches; i++ )
		{
			current_touches[i].raw = Input.touches[i];
			current_touches[i].fingerId = current_touches[i].raw.fingerId;
			current_touches[i].phase = current_touches[i].raw.phase;
			current_touches[i].position = current_touches[i].raw.position;
		}

		// This runs before valid_touches is rebuilt, so it captures the previous frame's list.
		prev_num_valid_touches = 0;
		for( int i = 0; i < num_valid_touches; i++ )
		{
			if( valid_touches[i].phase != TouchPhase.Ended )
			{
				prev_valid_touches[prev_num_valid_touches++] = valid_touches[i];
			}
		}

		num_valid_touches = 0;
		for( int i = 0; i < current_num_touches; i++ )
		{
			// The check is made per finger id, so a touch over a UI element is dropped without
			// affecting the other touches.
			bool is_over = evsys.IsPointerOverGameObject( current_touches[i].fingerId );
			touch_pointer_over[i] = is_over;
			if( !is_over && current_touches[i].phase != TouchPhase.Canceled && current_touches[i].phase != TouchPhase.Ended )
			{
				valid_touches[num_valid_touches++] = current_touches[i];
			}
		}
	}

	Texture2D MakeTex( int width, int height, Color col)
	{
		Color[] pix = new Color[width * height];
		for(int i = 0; i < pix.Length; i++)
		{
			pix[i] = col;
		}
		Texture2D result = new Texture2D(width, height);
		result.SetPixels(pix);
		result.Apply();
		return result;
	}

	void OnGUI()
	{
		if( !showDebug ) return;

		int width = Screen.width;
		int height = Screen.height;
		GUIStyle style = new GUIStyle();
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = (int)(height * 0.02f);
		style.normal.textColor = Color.yellow;

		// Setup the box
		GUIStyle box_style = new GUIStyle();
		GUILayout.BeginArea( new Rect( width*0.1f, height*0.1f, width*0.75f, height*0.5f ), box_style);
		GUILayout.BeginVertical();
		{
			GUILayout.Label( string.Format( "Touches: count={0} pointerover={1}", current_num_touches, pointer_over ), style );
			for( int i = 0; i < current_num_touches; i++ )
			{
				GUILayout.Label( string.Format( "  Touch {0}: fingerid={1}, position={2}, pointerover={3}, phase={4}", i, current_touches[i].fingerId, current_touches[i].position, touch_pointer_over[i], current_touches[i].phase ), style );
			}
			GUILayout.Label( string.Format( "Valid touches: count={0}", num_valid_touches ), style );
			for( int i = 0; i < num_valid_touches; i++ )
			{
				GUILayout.Label( string.Format( "  Touch {0}: fingerid={1}, position={2}, phase={3}", i, valid_touches[i].fingerId, valid_touches[i].position, valid_touches[i].phase ), style );
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndArea(); 
	}
}
