using UnityEngine;

/// <summary>
/// The per-sprite values a batched SDF quad carries in its vertex data: SDFSetter fills them from
/// the sprite's transform and fade, SpriteBatching writes them into the quad's uvs and colours.
/// </summary>
public struct SpriteBatchParameters
{
	public Vector3 _QuadPosition;
	public Vector2 _QuadScale;
	public float _ZRotation;
	public float _MinDist;
	public float _MaxDist;
	public float _WhiteStrength;
	public Color _Color;
}
