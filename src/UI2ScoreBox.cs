/*
 * Each frame while a level is loaded, writes the game's level score with group separators into the
 * UI2Box on this GameObject.
 */
using UnityEngine;

public class UI2ScoreBox : MonoBehaviour
{
	private UI2Box m_box;

	private void Start()
	{
		m_box = GetComponent<UI2Box>();
	}

	private void Update()
	{
		if (m_box != null && game.CurrentLevel != null)
		{
			m_box.m_text = game.Instance.level_score.ToString("N0");
		}
	}
}
