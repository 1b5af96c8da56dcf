/*
 * Puts this object's mesh on the Background sorting layer whenever it is enabled, in the editor as
 * well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundQuad : MonoBehaviour
{
	void OnEnable ()
	{
		MeshRenderer mr = GetComponent<MeshRenderer>();
		mr.sortingLayerName = "Background";
	}
}
