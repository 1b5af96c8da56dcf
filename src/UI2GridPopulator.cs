using UnityEngine;

public class UI2GridPopulator : MonoBehaviour
{
	public int m_num_entries;
	public GameObject m_prefab;

	public GameObject[] m_objects;


	public void Start()
	{
		// Objects already built for the entry count, and whatever their owner set on them, are kept.
		if(m_objects == null || m_objects.Length != m_num_entries)
			Repopulate();
	}

	/// <summary>
	/// Destroys or frees every child, then spawns m_num_entries copies of the prefab named
	/// prefab_index.
	/// </summary>
	public void Repopulate()
	{
		//clean us out
		{
			// Children are copied out first because freeing them changes the child list during the
			// loop.
			Transform[] children = new Transform[transform.childCount];
			for(int i=0; i<children.Length; ++i)
			{
				children[i] = transform.GetChild(i);
			}

			for(int i=0; i<children.Length; ++i)
			{
				// Pools are used only in play mode; in the editor children are destroyed at once.
				if(Application.isPlaying)
				{
					Pools.Free(children[i].gameObject);
				}
				else
				{
					DestroyImmediate(children[i].gameObject);
				}
			}
		}

		//spawn a bunch of prefabs in
		m_objects = new GameObject[m_num_entries];
		for(int i=0; i<m_num_entries; ++i)
		{
			GameObject obj = Pools.Alloc(m_prefab, Pools.AllocFlags.ACTIVATE);
			obj.transform.SetParent(transform, false);
			obj.name = string.Format("{0}_{1}", m_prefab.name, i);
			m_objects[i] = obj;
		}
	}

	public void Repopulate(int count)
	{
		m_num_entries = count;
		Repopulate();
	}
}
