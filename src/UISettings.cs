/*
 * Shared UI styling: colours, menu scroll settings, heart animation values, border sprites and
 * font sizes. GetBorderSprite and GetFontSize map an enum choice to the matching field, returning
 * null or 0 for any value outside the listed members.
 */
using UnityEngine;

public class UISettings : ScriptableObject
{
	public Color primary_color;
	public Color secondary_color;
	public Color	background_color;
	public Color	highlight_color;
	public float	main_menu_scroll_speed;
	public float	main_menu_scroll_spacing;
	public int		main_menu_scroll_font_size = 40;

    public float big_heart_max_scale = 2.0f;
    public float big_heart_scale_time = 1.0f;
    public float big_heart_move_time = 1.0f;
    public float big_heart_min_scale = 1.0f;
    public float big_heart_x_offset = -20;
    public float big_heart_y_offset = -20;


    public enum EBorderMode
    {
        None,
        AllSides,
        TopBottom
    }

    public Sprite m_bordersprite_none;
    public Sprite m_bordersprite_allsides;
    public Sprite m_bordersprite_topbottom;

    public Sprite GetBorderSprite(EBorderMode mode)
    {
        switch( mode )
        {
            case EBorderMode.None: return m_bordersprite_none;
            case EBorderMode.AllSides: return m_bordersprite_allsides;
            case EBorderMode.TopBottom: return m_bordersprite_topbottom;
        }
        return null;
    }

    /// <summary>
    /// Enum fields are stored as integers, so VSmall sits last; inserting members earlier would
    /// shift choices already saved.
    /// </summary>
    public enum EFontSize
    {
        Small,
        Medium,
        Big,
        VSmall
    }

    public TMPro.TMP_FontAsset m_normal_font;
    public float m_small_font_size;
    public float m_medium_font_size;
    public float m_big_font_size;
    public float m_vsmall_font_size = 15.0f;

    /// <summary>
    /// VSmall defaults to 15, the other sizes to 0 unless set on the asset.
    /// </summary>
    public float GetFontSize(EFontSize mode)
    {
        switch( mode )
        {
            case EFontSize.VSmall: return m_vsmall_font_size;
            case EFontSize.Small: return m_small_font_size;
            case EFontSize.Medium: return m_medium_font_size;
            case EFontSize.Big: return m_big_font_size;
        }

        return 0.0f;
    }

    public Color[] m_colour_palette;
}
