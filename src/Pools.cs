using System.Collections.Generic;
using UnityEngine;

// Object pools, one per prefab
static public class Pools
{
	[System.Flags]
	public enum AllocFlags
	{
		NONE = 0,
		ACTIVATE = 1
	}

	// The freed instances of each prefab, and the prefab each pooled instance came from
	static Dictionary<GameObject, Stack<GameObject>> free_lists = new Dictionary<GameObject, Stack<GameObject>>();
	static Dictionary<GameObject, GameObject> prefab_of = new Dictionary<GameObject, GameObject>();

	// New instances are made under this inactive object, so none of their scripts runs before the
	// caller has set them up.
	static GameObject holder;

	static public GameObject Alloc( GameObject prefab )
	{
		return Alloc( prefab, AllocFlags.NONE );
	}

	// The object comes back inactive unless ACTIVATE is given, so the caller can set its fields
	// before its OnEnable runs.
	static public GameObject Alloc( GameObject prefab, AllocFlags flags )
	{
		GameObject obj = Take( prefab, null );
		Finish( obj, flags );
		return obj;
	}

	static public GameObject Alloc( GameObject prefab, Transform parent, AllocFlags flags )
	{
		GameObject obj = Take( prefab, parent );
		Finish( obj, flags );
		return obj;
	}

	static public GameObject Alloc( GameObject prefab, Vector3 pos, Quaternion rot, AllocFlags flags )
	{
		GameObject obj = Take( prefab, null );
		obj.transform.position = pos;
		obj.transform.rotation = rot;
		Finish( obj, flags );
		return obj;
	}

	// Returns a pooled object to its prefab's pool; an object that did not come from a pool is
	// destroyed.
	static public void Free( GameObject obj )
	{
		if( obj == null )
		{
			return;
		}
		GameObject prefab;
		if( !prefab_of.TryGetValue( obj, out prefab ) )
		{
			Object.Destroy( obj );
			return;
		}
		Stack<GameObject> list = free_lists[prefab];
		if( list.Contains( obj ) )
		{
			return;
		}
		obj.SetActive( false );
		list.Push( obj );
	}

	static GameObject Take( GameObject prefab, Transform parent )
	{
		Stack<GameObject> list;
		if( !free_lists.TryGetValue( prefab, out list ) )
		{
			list = new Stack<GameObject>();
			free_lists[prefab] = list;
		}
		while( list.Count > 0 )
		{
			GameObject pooled = list.Pop();
			if( pooled != null )
			{
				pooled.transform.SetParent( parent, false );
				return pooled;
			}
			prefab_of.Remove( pooled );
		}

		if( holder == null )
		{
			holder = new GameObject( "Pools" );
			holder.SetActive( false );
		}
		GameObject obj = (GameObject)Object.Instantiate( prefab, holder.transform, false );
		obj.name = prefab.name;
		obj.SetActive( false );
		obj.transform.SetParent( parent, false );
		prefab_of[obj] = prefab;
		return obj;
	}

	static void Finish( GameObject obj, AllocFlags flags )
	{
		if( ( flags & AllocFlags.ACTIVATE ) != 0 )
		{
			obj.SetActive( true );
		}
	}
}
