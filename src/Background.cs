/*
 * Builds a grid of block objects behind the scene, drives their shared material's shader
 * parameters every frame and pushes blocks forward in a dome shape. Rebuild must run first to
 * create the blocks, the depth arrays and the material clone; Update and Sphere rely on them.
 * Sphere computes target depths from each block's distance to the grid centre, and ApplyBlockDepth
 * turns a depth into the block's local z position.
 */
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so shader parameters update while editing the scene.
/// </summary>
[ExecuteInEditMode]
public class Background : MonoBehaviour
{
    public GameObject m_block_prefab;
    /// <summary>
    /// Blocks, current depths and target depths share one row-major index from Idx.
    /// </summary>
    public GameObject[] m_blocks;
    public float[] m_depths;
    public float[] m_target_depths;
    public int m_x_blocks = 5;
    public int m_y_blocks = 5;
    public float m_block_size = 5f;
    public float m_block_thickness = 5f;
    public float m_z_offset = 0.1f;
    public Color m_color;
    public Color m_border_color;
    public float m_border_radius;
    public GameObject m_light;
    public Vector2 m_light_plane_size = new Vector2(10, 10);
    public Texture m_projection;
    public Texture m_ui;

    [SerializeField]
    private Material m_material;

    /// <summary>
    /// Row-major index: in a 5 by 5 grid, block (2, 3) is 2 + 3 * 5 = 17.
    /// </summary>
    private int Idx(int x, int y)
    {
        return x + y * m_x_blocks;
    }

    /// <summary>
    /// Destroys any existing blocks, then allocates m_x_blocks * m_y_blocks new ones laid out
    /// centred on this transform with zero depth.
    /// </summary>
    public void Rebuild()
    {
        Debug.Log("Rebuilding background");

        // Delete old blocks.
        if (m_blocks != null)
        {
            for (int i = 0; i < m_blocks.Length; ++i)
            {
                DestroyImmediate(m_blocks[i]);
            }
            m_blocks = null;
        }

        // Create block array.
        m_blocks = new GameObject[m_x_blocks * m_y_blocks];
        m_depths = new float[m_blocks.Length];
        m_target_depths = new float[m_blocks.Length];

        // Figure out block offsets.
        float x_start = -0.5f * m_block_size * (m_x_blocks - 1);
        // Centres the grid: 5 blocks of size 5 start at -10, giving x positions -10, -5, 0, 5 and
        // 10.
        float y_start = -0.5f * m_block_size * (m_y_blocks - 1);

        // Clone material from prefab so we can change shader parameters; the last clone is freed.
        DestroyImmediate(m_material);
        // All blocks share this one clone, so a single SetColor or SetVector call affects the
        // whole grid.
        m_material = new Material(m_block_prefab.GetComponent<MeshRenderer>().sharedMaterial);

        // Create blocks.
        for (int x = 0; x < m_x_blocks; ++x)
        {
            for (int y = 0; y < m_y_blocks; ++y)
            {
                GameObject block = Pools.Alloc(m_block_prefab, Pools.AllocFlags.ACTIVATE);
                block.transform.SetParent(transform);
                int idx = Idx(x, y);
                m_depths[idx] = m_target_depths[idx] = 0;
                m_blocks[x + y * m_x_blocks] = block;
                block.GetComponent<MeshRenderer>().material = m_material;

                block.transform.localScale = new Vector3(m_block_size, m_block_size, m_block_thickness);
                block.transform.localPosition =
                    new Vector3(
                        x_start + m_block_size * x,
                        y_start + m_block_size * y,
                        0);
            }
        }

        // Spherify the heights.
        for (int i = 0; i < m_blocks.Length; ++i)
        {
            // Applies the zero depths so every block starts flush at its base z position.
            ApplyBlockDepth(i);
        }
    }

    public void Update()
    {

        // Nothing to update until Rebuild has created the blocks and the material.
        if (m_blocks == null)
        {
            return;
        }

        // Update material settings.
        m_material.SetColor("_Color", m_color);
        // Material values are pushed every frame so inspector edits and light or camera movement
        // show immediately.
        m_material.SetColor("_BorderColor", m_border_color);
        m_material.SetFloat("_BorderRadius", m_border_radius);
        m_material.SetVector("_LightPlaneSize", m_light_plane_size);
        if (m_projection != null)
        {
            m_material.SetTexture("_MainTex", m_projection);
        }

        if (m_ui != null)
        {
            m_material.SetTexture("_MainTex2", m_ui);
        }

        if (m_light != null)
        {
            m_material.SetVector("_LightPos", m_light.transform.position);
        }

        m_material.SetVector("_CameraPos", Camera.main.transform.position);
    }

    /// <summary>
    /// Depth falls off linearly from twice the block thickness at the centre to zero at the corner
    /// blocks.
    /// </summary>
    public void Sphere(bool instant)
    {
        float x_start = -0.5f * m_block_size * (m_x_blocks - 1);
        float y_start = -0.5f * m_block_size * (m_y_blocks - 1);
        // Distance from the centre to a corner block; for a 5 by 5 grid of size 5 this is
        // sqrt(200), about 14.14.
        float max_mag = Mathf.Sqrt(x_start * x_start + y_start * y_start);

        for (int i = 0; i < m_blocks.Length; ++i)
        {
            Vector3 pos = m_blocks[i].transform.localPosition;
            pos.z = 0;
            float mag = Mathf.Clamp(pos.magnitude / max_mag, 0f, 1f);
            // With thickness 5 the centre block gets (1 - 0) * 10 = 10, and a corner block gets 0.
            m_target_depths[i] = (1 - mag) * m_block_thickness * 2;
        }

        UpdateBlockDepths(instant);
    }

    /// <summary>
    /// With instant set, depths jump to their targets; otherwise the current depths are simply
    /// reapplied unchanged.
    /// </summary>
    private void UpdateBlockDepths(bool instant)
    {
        if (instant)
        {
            for (int i = 0; i < m_blocks.Length; ++i)
            {
                m_depths[i] = m_target_depths[i];
            }
        }

        for (int i = 0; i < m_blocks.Length; ++i)
        {
            ApplyBlockDepth(i);
        }
    }

    private void ApplyBlockDepth(int idx)
    {
        Vector3 pos = m_blocks[idx].transform.localPosition;
        // The base offset puts the block's back face at m_z_offset; with thickness 5, offset 0.1
        // and depth 10, z is 2.5 + 0.1 + 10 = 12.6.
        pos.z = m_block_thickness * 0.5f + m_z_offset + m_depths[idx];
        m_blocks[idx].transform.localPosition = pos;
    }
}
