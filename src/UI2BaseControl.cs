/*
 * Base for UI controls that share a UISettings; RefreshVisuals does nothing here.
 */
using UnityEngine;
using I2.Loc;

public class UI2BaseControl : MonoBehaviour
{
	public UISettings m_settings;

	public virtual void RefreshVisuals()
	{
	}
}
