/*
 * Shows its mesh only while game.Instance enables both warp effects and warp-shape drawing.
 */
using UnityEngine;

public class WarpShape : MonoBehaviour 
{
	// Use this for initialization
	void OnEnable () 
	{
		RefreshEnabled();
	}
	
	public void RefreshEnabled()
	{
		GetComponent<MeshRenderer>().enabled = game.Instance.enable_warp_effects && game.Instance.draw_warp_shapes;
	}
}
