/*
 * An icon button for one upgrade tree. Init stores the menu and index and takes that tree's icon,
 * a click reports the index back to the menu, and Update fades the button's own Image alpha toward
 * 1 while selected and toward 0 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI2UpgradeButton : MonoBehaviour 
{
	// Inspector
	public Image m_image;

	// Fields
	public UI2UpgradesMenu m_menu;
	public int m_idx;
	public bool m_selected;

	// Methods
	public void
	Init(UI2UpgradesMenu menu, int idx)
	{
		m_menu = menu;
		m_idx = idx;

		m_image.sprite = menu.m_upgrade_list.m_upgrade_trees[idx].m_icon;
	}

	public void
	OnClick()
	{
		m_menu.OnUpgradeButtonClicked(m_idx);
	}

	public void
	Update()
	{
		Image i = GetComponent<Image>();
		if (m_selected)
		{
			i.color = Utils.MoveColourTowards(i.color, i.color.SetAlpha(1.0f), Time.deltaTime * 4);
		}
		else
		{
			i.color = Utils.MoveColourTowards(i.color, i.color.SetAlpha(0.0f), Time.deltaTime * 4);
		}
	}
}
