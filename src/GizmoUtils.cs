using UnityEngine;
using System.Collections.Generic;

public static class GizmoUtils {

	// returns a Vector3 (with z from argument) from a Vector2
	private static Vector3 V2toV3(Vector2 v2, float z = 0f)
	{
		return new Vector3(v2.x, v2.y, z);
	}

	/// <summary>
	/// Saves earlier Gizmos colours so nested Push and Pop calls restore them in LIFO order.
	/// </summary>
	private static List< Color > m_colour_stack = new List< Color >() ;

	public static void PushColour( Color c )
	{
		m_colour_stack.Add( Gizmos.color ) ;
		Gizmos.color = c ;
	}

	/// <summary>
	/// Popping an empty stack does nothing and leaves Gizmos.color unchanged.
	/// </summary>
	public static void PopColour()
	{
		if( m_colour_stack.Count > 0 )
		{
			int end = m_colour_stack.Count-1 ;
			Gizmos.color = m_colour_stack[ end ] ;
			m_colour_stack.RemoveAt( end ) ;
		}
	}

	// Gizmos.DrawLine using 2 Vector2
	public static void DrawLine2D(Vector2 from, Vector2 to, float z = 0f)
	{
		Gizmos.DrawLine (V2toV3 (from, z), V2toV3 (to, z));
	}

	// Draw a cross centered on the position, point size, in 2D
	public static void DrawCross2D( float size, Vector2 centre, float z = 0f )
	{
		DrawLine2D (centre - Vector2.up * size, centre + Vector2.up * size, z);
		DrawLine2D (centre - Vector2.right * size, centre + Vector2.right * size, z);
	}

}
