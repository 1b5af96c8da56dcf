/*
 * Stretches a sprite into a line from start_pos to end_pos. It is centred midway, rotated so its
 * down axis points along the line, and scaled to width by length, with UV tiling of length over
 * width and a random fourth component each frame. It returns itself to the pool after lifetime
 * seconds.
 */
using UnityEngine;

public class sparkeffect : MonoBehaviour
{
    private Material mat;
    public Vector2 start_pos = Vector2.zero;
    public Vector2 end_pos = Vector2.zero;

    public float width = 2.0f;

    public float lifetime = 0.1f;
    private float spawn_time;

    void OnEnable()
    {
        mat = GetComponent<SpriteRenderer>().material;
        spawn_time = Time.time;
    }

    void Update()
    {
        Vector2 delta = end_pos - start_pos;
        float mag = delta.magnitude;
        // When the two ends are within 0.001 units of each other, the transform and material are
        // left unchanged this frame.
        if (mag > 0.001f)
        {
            Vector2 pos = (end_pos + start_pos) * 0.5f;
            transform.position = new Vector3(pos.x, pos.y, 0.0f);
            transform.rotation = Quaternion.FromToRotation(-Vector3.up, new Vector3(delta.x, delta.y, 0));
            transform.localScale = new Vector3(width, mag);
            // For example, a length of 8 at width 2 tiles the texture 4 times along the line.
            mat.SetVector("_UVScaleOffset", new Vector4(1, mag / width, 0, Random.Range(0.0f, 20.0f)));
        }

        if (Time.time - spawn_time > lifetime)
        {
            Pools.Free(gameObject);
        }
    }
}
