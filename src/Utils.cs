using UnityEngine;

// Basic utility functions
static public class Utils
{
	// Find a parent of the specified component in the hierarchy
	static public T FindParentWithComponent<T>( Transform t ) where T : Component
	{
		// t itself is checked first, then each parent up to the root; null if none has T.
		while( t != null )
		{
			T p = t.GetComponent<T>();
			if( p != null )
			{
				return p;
			}
			t = t.transform.parent;
		}
		return null;
	}

	// Find a parent of the specified component in the hierarchy
	static public T FindParentWithComponent<T>( GameObject go ) where T : Component
	{
		return FindParentWithComponent<T>( go.transform );
	}

	// Find a child with a specific name that also contains a component
	static public T FindChildWithComponent<T>( Transform t, string name ) where T : Component
	{
		Transform child = t.FindChild( name );
		return child != null ? child.GetComponent<T>() : null;
	}

	// Find a child with a specific name that also contains a component
	static public T FindChildWithComponent<T>( GameObject go, string name ) where T : Component
	{
		return FindChildWithComponent<T>( go.transform, name );
	}

	// Convert string to an enum value
	static public T StringToEnum<T>( string s, T default_value )
	{
		try
		{
			// Any parse failure, including a null or unknown name, returns default_value instead
			// of throwing.
			return (T)System.Enum.Parse( typeof(T), s );
		}
		catch( System.Exception )
		{
		}
		return default_value;
	}

	// Override the alpha component of a colour
	static public Color SetAlpha( this Color x, float a )
	{
		x.a = a;
		return x;
	}

	// Round to the nearest multiple of steps
	static public float RoundToNearest( float x, float step )
	{
		// Example: x 7.3 with step 2 gives 3.65, then 4, then 8. A step of zero gives a non-finite
		// result.
		x /= step;
		x = Mathf.Round( x );
		x *= step;
		return x;
	}

	// Check if two floating point values are within a threshold of each other
	static public bool IsEffectivelyEqual( float a, float b, float epsilon = float.Epsilon )
	{
		// The default epsilon is the smallest positive float, so by default this is close to exact
		// equality.
		return Mathf.Abs( a - b ) <= epsilon;
	}
	static public bool IsEffectivelyEqual( this Vector2 a, Vector2 b, float epsilon = float.Epsilon )
	{
		return IsEffectivelyEqual( a.x, b.x, epsilon ) && IsEffectivelyEqual( a.y, b.y, epsilon );
	}
	static public bool IsEffectivelyEqual( Vector3 a, Vector3 b, float epsilon = float.Epsilon )
	{
		return IsEffectivelyEqual( a.x, b.x, epsilon ) && IsEffectivelyEqual( a.y, b.y, epsilon )&& IsEffectivelyEqual( a.z, b.z, epsilon );
	}
	static public bool IsEffectivelyEqual( Vector4 a, Vector4 b, float epsilon = float.Epsilon )
	{
		return IsEffectivelyEqual( a.x, b.x, epsilon ) && IsEffectivelyEqual( a.y, b.y, epsilon )&& IsEffectivelyEqual( a.z, b.z, epsilon )&& IsEffectivelyEqual( a.w, b.w, epsilon );
	}

	// Helper function to move colour towards target while in play or editmode
	static public Color MoveColourTowards( this Color current, Color target, float amount )
	{
		Color new_col = current;
		new_col.r = Mathf.MoveTowards( new_col.r, target.r, amount );
		new_col.g = Mathf.MoveTowards( new_col.g, target.g, amount );
		new_col.b = Mathf.MoveTowards( new_col.b, target.b, amount );
		new_col.a = Mathf.MoveTowards( new_col.a, target.a, amount );
		return new_col;
	}

	static public Color MoveColourTowards( Color current, Color target, float playmode_amount, float editmode_amount )
	{
		return MoveColourTowards( current, target, Application.isPlaying ? playmode_amount : editmode_amount );
	}

	// Helper function to move the alpha component while in play or editmode
	static public Color MoveAlphaTowards( Color current, float target, float amount )
	{
		Color new_col = current;
		new_col.a = Mathf.MoveTowards( new_col.a, target, amount );
		return new_col;
	}

	static public Color MoveAlphaTowards( Color current, float target, float playmode_amount, float editmode_amount )
	{
		return MoveAlphaTowards( current, target, Application.isPlaying ? playmode_amount : editmode_amount );
	}

	// Helper function to move a float towards a target while in play or edit mode
	static public float MoveTowards( float curr_pos, float targ_pos, float playmode_amount, float editmode_amount )
	{
		return Mathf.MoveTowards( curr_pos, targ_pos, Application.isPlaying ? playmode_amount : editmode_amount );
	}

	// Calulate a pulsating value from a speed
	static public float TimePulse( float speed )
	{
		// Edit mode uses real time since startup, so pulses still animate outside play mode.
		float time = Application.isPlaying ? Time.time : Time.realtimeSinceStartup;
		float pulse = Mathf.Sin( time*speed*2.0f*Mathf.PI );
		// Maps the sine from -1..1 to 0..1. Speed is in cycles per second, so 0.5 completes a
		// cycle every 2 seconds.
		pulse = (pulse+1.0f)*0.5f;
		return pulse;
	}

	// Reversibly scramble a 64-bit value
	static public ulong WangHash( ulong key )
	{
		// Each step is invertible, so distinct inputs always give distinct outputs.
		key = (~key) + (key << 21);
		key = key ^ (key >> 24);
		key = (key + (key << 3)) + (key << 8);
		key = key ^ (key >> 14);
		key = (key + (key << 2)) + (key << 4);
		key = key ^ (key >> 28);
		key = key + (key << 31);
		return key;
	}
	// Reversibly scramble a 64-bit value
	static public long WangHash( long key )
	{
		return (long)WangHash((ulong)key);
	}

	// Encrypted 64-bit values
	[System.Serializable]
	public class EncryptedInt64
	{
		// Constructor
		public EncryptedInt64()
		{
			// Keys start from a hash of the current time, so the stored bits differ between runs. The
			// value stored is the key's mask, so it reads as zero.
			ulong key = WangHash( (ulong)System.DateTime.Now.ToBinary() );
			Store( key, WangHash( key ) );
		}
		public EncryptedInt64( long initial_value )
		{
			ulong key = WangHash( (ulong)System.DateTime.Now.ToBinary() );
			Store( key, key );
			Write( initial_value );
		}

		// Encrypted data
		public ulong m_low;
		/// <summary>
		/// m_low holds the key and m_high the complement of the masked value, so neither field
		/// holds the value as it is.
		/// </summary>
		public ulong m_high;

		// Load and store the key and the complemented encrypted value
		private void Load( out ulong _key, out ulong _encrypted_value )
		{
			_key = m_low;
			_encrypted_value = ~m_high;
		}
		private void Store( ulong _key, ulong _encrypted_value )
		{
			m_low = _key;
			m_high = ~_encrypted_value;
		}

		// Read accessor
		public long Read()
		{
			ulong key;
			ulong encrypted_value;
			Load( out key, out encrypted_value );
			// The mask is the hash of the stored key, matching what Write used.
			return (long)(WangHash(key)^encrypted_value);
		}

		// Write accessor
		public void Write( long _value )
		{
			ulong key;
			ulong encrypted_value;
			Load( out key, out encrypted_value );
			// The key advances on every write, so storing the same value twice still changes both
			// fields.
			key = WangHash(key);
			key = WangHash(key);
			encrypted_value = WangHash(key)^(ulong)_value;
			Store( key, encrypted_value );
		}

		// Various accessors
		public long current
		{
			get { return Read(); }
			set { Write(value); }
		}
		public static implicit operator long(EncryptedInt64 v)
		{
			return v.current;
		}

		// Test of the encoding
		public static void Test()
		{
			EncryptedInt64 int64_test = new EncryptedInt64();
			for( int i = 0; i < 100; i++ )
			{
				long l = int64_test.Read();
				Debug.Log( string.Format( "Test of iteration {0} is {1} with data {2},{3}, xor test {4}", i, l, int64_test.m_low, int64_test.m_high, int64_test.m_low ^int64_test.m_high ) );
				int64_test.Write( i*10-55 );
			}
		}
	}

	// Adjust angle so it's within Pi of zero
	static public float ModAngleToWithinPi( float angle )
	{
		// Result lies in (-PI, PI]. Example: 3.5*PI becomes -0.5*PI.
		while( angle > Mathf.PI )
		{
			angle -= 2.0f*Mathf.PI;
		}
		while( angle <= -Mathf.PI )
		{
			angle += 2.0f*Mathf.PI;
		}
		return angle;
	}

	// Compare angle to target angle and adjust so it's within Pi of the target
	static public float ModAngleToWithinPiOfTarget( float angle, float target )
	{
		// Shifting by target keeps the result within PI of target rather than of zero.
		angle -= target;
		angle = ModAngleToWithinPi( angle );
		angle += target;
		return angle;
	}

	// Destroy an object playmode-independently
	static public void DestroyObject( Object obj )
	{
		// In play mode GameObjects return to the pool; outside play mode Destroy is not allowed,
		// so DestroyImmediate is used.
		if( Application.isPlaying )
		{
			if( obj is GameObject )
			{
				Pools.Free( obj as GameObject );
			}
			else
			{
				Object.Destroy( obj );
			}
		}
		else
		{
			Object.DestroyImmediate( obj );
		}
	}

	// Reset the local coordinates of a transform
	static public void ResetLocalTransform( Transform transform )
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	// Convert from Vector3 to Vector2
	static public Vector2 V2( Vector3 v )
	{
		return new Vector2( v.x, v.y );
	}


	// Convert from Vector2 to V3
	static public Vector3 V3( Vector2 v )
	{
		return new Vector3( v.x, v.y, 0.0f );
	}
}
