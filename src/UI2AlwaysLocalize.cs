using UnityEngine;
using I2.Loc;

/// <summary>
/// Caches the Localize component on start; the per-frame update does nothing yet.
/// </summary>
public class UI2AlwaysLocalize : MonoBehaviour
{
	private Localize m_loc;

	// Use this for initialization
	void Start ()
	{
		m_loc = GetComponent<Localize>();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
