/*
 * When a 2D trigger touches a collider on the PowerUp layer, the PowerUp found from that object is
 * collected.
 */
using UnityEngine;

public class PowerupCollector : MonoBehaviour
{
	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer( "PowerUp" ))
		{
			var power_up = Utils.FindParentWithComponent<PowerUp>( other.gameObject );
			if (power_up != null)
			{
				power_up.OnCollect();
			}
		}
	}
}
