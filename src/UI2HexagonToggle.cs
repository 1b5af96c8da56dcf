using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UI2HexagonToggle : MonoBehaviour
{
	public Image m_foreground;
	public Image m_background;
	public Color m_on_colour;
	public Color m_off_colour;

	public bool m_state;

	// Use this for initialization
	void Start ()
	{
		Refresh();
	}
	
	// Update is called once per frame
	void Update ()
	{
		Refresh();
	}

	void Refresh()
	{
		m_foreground.color = m_state ? m_on_colour : m_off_colour;
	}
}
