/*
 * Each frame, picks the shield gradient texture: purple while playing a level whose title starts
 * with "2.10", blue otherwise. The texture is set on the renderer's own material instance, fetched
 * on enable.
 */
using UnityEngine;

public class ShieldOverlay : MonoBehaviour
{
    public Texture2D m_blue_shield_grad;
    public Texture2D m_purple_shield_grad;
    private Material m_material;

    public void OnEnable()
    {
        m_material = GetComponent<MeshRenderer>().material;
    }

    public void Update()
    {
        if (game.Instance.isPlaying && game.CurrentLevel.m_title.StartsWith("2.10"))
        {
            // Level 2.10 - give it the purple grad.
            m_material.SetTexture("_GradTex", m_purple_shield_grad);
        }
        else
        {
            // Everything else gets the boring blue.
            m_material.SetTexture("_GradTex", m_blue_shield_grad);
        }
    }
}
