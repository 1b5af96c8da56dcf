/*
 * Makes GraphicRaycaster reject every raycast on this object's graphics and on those below it, so
 * they never receive pointer input.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPreventInput : MonoBehaviour, ICanvasRaycastFilter {

	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		return false;
	}
}
