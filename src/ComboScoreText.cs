/*
 * Holds two assignable TextMeshPro text objects, named for score and total.
 */
using UnityEngine;
using TMPro;

public class ComboScoreText : MonoBehaviour
{
	public TextMeshPro m_score_text;
	public TextMeshPro m_total_text;
}
