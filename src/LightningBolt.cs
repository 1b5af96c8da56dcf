using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One lightning bolt of the gun, taken from the pool once per touch slot. The gun sets its ends,
/// level and colour each frame it fires, and adds an offshoot for each target the bolt strikes.
/// </summary>
public class LightningBolt : MonoBehaviour
{
    public Vector2 start = Vector2.zero;
    public Vector2 end = Vector2.zero;
    public int level;
    public Color col = Color.white;

    // The points the bolt branches out to; the gun clears it to null before each strike.
    public List<Vector2> offshoots;

    public void AddOffshoot(Vector2 pos)
    {
        if (offshoots == null)
        {
            offshoots = new List<Vector2>();
        }
        offshoots.Add(pos);
    }
}
