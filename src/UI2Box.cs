/*
 * A UI box that can act as a button: it colours its background, border and text from the shared
 * palette by integer index, takes font size from settings, and shows m_text either as a
 * localization term or as literal text. RefreshVisuals applies everything and forces the text to
 * be set again. Update reapplies font size, text colour and text every frame, but sets the text
 * only when m_text has changed. When an enabled Button is present, its tint colours come from the
 * background colour and its clicks play the chosen sound.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class UI2Box : UI2BaseControl
{
	/// <summary>
	/// Sound played by OnButtonClick; NONE plays nothing.
	/// </summary>
	public enum UISound
	{
		NONE,
		SMALL_POSITIVE,
		SMALL_NEGATIVE,
		BIG_POSITIVE,
		BIG_NEGATIVE,
	}

	public Image m_background_image;
	public Image m_border_image;

	public TextMeshProUGUI m_text_box;

	public bool m_localize = true;

	public UISettings.EBorderMode m_border;
	public bool m_force_upper_case;
	public UISettings.EFontSize m_font_size;
	public bool m_auto_font_size = true;
	public float m_font_size_mult = 1;
	public int m_background_colour_index = 2;
	public int m_border_colour_index;
	public int m_text_colour_index;
	public Color m_background_colour_mult = Color.white;
	public Color m_border_colour_mult = Color.white;
	public Color m_text_colour_mult = Color.white;

	public string m_text;
	/// <summary>
	/// Last text applied; RefreshText compares m_text against it and sets the text again only on a
	/// change or when forced.
	/// </summary>
	string m_cached_text;
	public UISound m_click_sound = UISound.SMALL_POSITIVE;

	/// <summary>
	/// Localize component on the text object, found or added the first time localization is needed.
	/// </summary>
	I2.Loc.Localize m_cached_loc;

	// Use this for initialization
	public void OnEnable ()
	{
		RefreshVisuals();
	}

	/// <summary>
	/// Returns the looked-up translation, or the input prefixed with LOCERR: when the lookup yields
	/// nothing.
	/// </summary>
	string LocText(string txt)
	{
		string res;
		if(LocalizationManager.TryGetTermTranslation(m_cached_text, out res))
		{

		}

		if(string.IsNullOrEmpty(res))
		{
			return "LOCERR:" + txt;
		}
		else
		{
			return res;
		}
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if(m_text_box != null)
		{
			if(!m_auto_font_size)
			{
				m_text_box.fontSize = m_settings.GetFontSize(m_font_size) * m_font_size_mult;
			}
			else
			{
				m_text_box.fontSizeMax = m_settings.GetFontSize(m_font_size) * m_font_size_mult;
			}
			m_text_box.enableAutoSizing = m_auto_font_size;

			RefreshText();

			m_text_box.color = m_settings.m_colour_palette[m_text_colour_index] * m_text_colour_mult;
		}
	}

	void RefreshText(bool force=false)
	{
		// On first use with localization on, finds or adds the Localize component and forces a
		// text push, because a freshly added component has no term yet.
		if(m_cached_loc == null)
		{
			if(m_localize)
			{
				m_cached_loc = m_text_box.GetComponent<I2.Loc.Localize>();
				if(m_cached_loc == null)
				{
					m_cached_loc = m_text_box.gameObject.AddComponent<I2.Loc.Localize>();
				}

				force = true;
			}
		}
		else if(!m_localize)
		{
			// Turning localization off removes the component so it no longer writes over the
			// literal text.
			Utils.DestroyObject(m_cached_loc);
			m_cached_loc = null;
		}

		if(m_cached_loc != null)
		{
			// Localized text is upper-cased through the component's modifier; the literal path
			// below upper-cases the string itself.
			m_cached_loc.PrimaryTermModifier = m_force_upper_case ? Localize.TermModification.ToUpper : Localize.TermModification.DontModify;
		}


		if(m_text != m_cached_text || force)
		{
			m_cached_text = m_text;

			if(m_localize)
			{
				m_cached_loc.SetTerm(m_cached_text, null);
			}
			else
			{
				string str = m_cached_text;
				if(m_force_upper_case)
				{
					str = str.ToUpper();
				}
				m_text_box.text = str;
			}
		}
	}

	public void OnButtonClick()
	{
		switch(m_click_sound)
		{
		case UISound.SMALL_POSITIVE:
			SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);
			break;

		case UISound.SMALL_NEGATIVE:
			SFX.Play(ESound.UI_MENU_SMALL_NEGATIVE);
			break;

		case UISound.BIG_POSITIVE:
			SFX.Play(ESound.UI_MENU_BIG_POSITIVE);
			break;

		case UISound.BIG_NEGATIVE:
			SFX.Play(ESound.UI_MENU_BIG_NEGATIVE);
			break;

		case UISound.NONE:
		default:
			break;
		}
	}

	public override void RefreshVisuals()
	{
		Color bg_colour = m_settings.m_colour_palette[m_background_colour_index] * m_background_colour_mult;
		// Only an enabled Button gets tint colours and the click listener; otherwise the
		// background is coloured directly below.
		Button button = GetComponent<Button>();

		if(button != null && button.enabled)
		{
			button.targetGraphic = m_background_image;

			// Palette index 0 makes every state fully transparent; otherwise the base alpha is
			// 217/255, about 0.85, giving highlight 1 after clamping, pressed about 0.64 and
			// disabled about 0.43.
			float bg_a = m_background_colour_index == 0 ? 0.0f : 0.85098039215686274509803921568627f; // 217/255
			ColorBlock block = button.colors;
			block.normalColor = bg_colour.SetAlpha(bg_a);
			block.highlightedColor = bg_colour.SetAlpha(Mathf.Clamp01(bg_a + 0.25f));
			block.pressedColor = bg_colour.SetAlpha(Mathf.Clamp01(bg_a * 0.75f));
			block.disabledColor = bg_colour.SetAlpha(Mathf.Clamp01(bg_a * 0.50f));
			block.colorMultiplier = 1;
			button.colors = block;

			// A default Navigation has mode None, so keyboard and pad navigation skip this button.
			button.navigation = new Navigation();

			// Removing before adding keeps the listener from stacking up when RefreshVisuals runs
			// more than once.
			button.onClick.RemoveListener(OnButtonClick);
			button.onClick.AddListener(OnButtonClick);
		}

		if(m_background_image != null)
		{
			// With a button the image stays white because the button tint colours it; without one
			// the palette colour goes straight onto the image.
			m_background_image.color = button != null && button.enabled ? Color.white : bg_colour;
		}

		if(m_border_image != null)
		{
			m_border_image.sprite = m_settings.GetBorderSprite(m_border);
			m_border_image.color = m_settings.m_colour_palette[m_border_colour_index] * m_border_colour_mult;
		}

		if(m_text_box != null)
		{
			if(!m_auto_font_size)
			{
				m_text_box.fontSize = m_settings.GetFontSize(m_font_size) * m_font_size_mult;
			}
			else
			{
				m_text_box.fontSizeMax = m_settings.GetFontSize(m_font_size) * m_font_size_mult;
			}
			m_text_box.enableAutoSizing = m_auto_font_size;

			// Forced so that changes to localization or upper-casing apply even when m_text is
			// unchanged.
			RefreshText(true);

			m_text_box.color = m_settings.m_colour_palette[m_text_colour_index] * m_text_colour_mult;

			m_text_box.SetAllDirty();
		}
	}
}
