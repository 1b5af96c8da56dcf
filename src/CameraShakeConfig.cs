using UnityEngine;

public class CameraShakeConfig : ScriptableObject
{
    public float m_length = 1f;

    public AnimationCurve m_fall_off = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    /// <summary>
    /// The higher the frequency, the faster the oscillation are, but also the more visually coarse, such as to simulate a crazy ordeal.
    /// </summary>
    public float m_frequency = 20;

    /// <summary>
    /// This parameter affects how the octaves oscillate; this is normally best with 2, but sometimes you may want 3, 4, or 5.
    /// </summary>
    public float m_lacunarity = 2;

    /// <summary>
    /// This modifies the power of per octave noise; this is normally best with 1 or a value slightly less than 1, such as 0.8f.
    /// </summary>
    public float m_persistence = 1;

    /// <summary>
    /// The number of noise patterns of different frequencies compounded (added) together; normally 4 is quite suitable.
    /// </summary>
    public int m_octaves = 4;

    public float m_x_scale = 0.25f;

    public float m_y_scale = 0.25f;

    /// <summary>
    /// Returns camera Perlin noise for the defined position.
    /// </summary>
    /// <returns>Final amount of offset as an output from the wave function for a particular position and plane.</returns>
    /// <param name="position">The location for which to acquire camera Perlin noise; this could be the time variable.</param>
    /// <param name="plane">The axis/plane the camera Perlin noise is retrieved for; can be either 0 (for horizontal) or 1 (for vertical).</param>
    public float Sample(float position, float plane)
    {
        float freq = m_frequency;
        float amplitude = 1;
        float final = 0;

        // Each octave multiplies frequency by m_lacunarity and amplitude by m_persistence, so with
        // 4 octaves, lacunarity 2 and persistence 1 the frequencies are 20, 40, 80, 160, all at
        // full weight.
        for (int o = 0; o < m_octaves; o++)
        {
            float orig = Mathf.PerlinNoise(position * freq, plane);
            // PerlinNoise returns roughly 0 to 1, and this maps it to -1 to 1 so the shake is
            // centred on zero. With persistence 1 the sum can reach about ±m_octaves.
            final += ((orig * 2) - 1) * amplitude;
            freq *= m_lacunarity;
            amplitude *= m_persistence;
        }

        // No normalisation is applied, so callers scale the result themselves, for example by
        // m_x_scale or m_y_scale.
        return final;
    }
}
