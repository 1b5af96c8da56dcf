/*
 * Each frame, also in edit mode, resizes this RectTransform to enclose the world corners of every
 * RectTransform below it, plus m_pad on each side. Corners are gathered in world space and
 * converted to local space only for the outer min and max before width and height are set.
 */
using UnityEngine;

[ExecuteInEditMode] // Set Visual logic-scripts to also execute in edit mode.
public class UI2ContentSizeFitter : MonoBehaviour
{
	public Vector2 m_pad = Vector2.zero;

	void Start ()
	{
		Resize();
	}

	// Update is called once per frame
	void Update ()
	{
		Resize();
	}

	void Resize()
	{
		RectTransform my_rect = transform as RectTransform;
		// Starts inverted so the first corner found sets both bounds.
		Vector3 min = Vector3.one * float.MaxValue;
		Vector3 max = -min;

		for(int i=0; i<transform.childCount; ++i)
		{
			GetWorldBoundsRecursive(transform.GetChild(i), ref min, ref max);
		}

		min = transform.InverseTransformPoint(min);
		max = transform.InverseTransformPoint(max);

		// Padding applies on both sides, so a pad x of 5 widens the rect by 10.
		min -= Utils.V3(m_pad);
		max += Utils.V3(m_pad);

		my_rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, max.x - min.x);
		my_rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, max.y - min.y);
	}

	void GetWorldBoundsRecursive(Transform trans, ref Vector3 min, ref Vector3 max)
	{
		RectTransform rect = trans as RectTransform;
		if(rect != null)
		{
			Vector3[] corners = new Vector3[4];
			rect.GetWorldCorners(corners);

			for(int i=0; i<corners.Length; ++i)
			{
				min = Vector3.Min(min, corners[i]);
				max = Vector3.Max(max, corners[i]);
			}
		}

		for(int i=0; i<trans.childCount; ++i)
		{
			GetWorldBoundsRecursive(trans.GetChild(i), ref min, ref max);
		}

	}
}
