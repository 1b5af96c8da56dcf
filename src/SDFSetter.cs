/*
 * Collects the materials of sprite renderers using the "Custom/sdfrgb" shader, from this object
 * and all its descendants. For each one it records the starting colour, max distance and white
 * strength, and later fades all of them together by one factor. Init must run before SetFades or
 * BuildSpriteBatchParameters, because both read the list it builds. SetFades also stores the
 * factor that BuildSpriteBatchParameters uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SDFSetter : MonoBehaviour
{
    public List<Element> elements;

    [Serializable]
    public class Element
    {
        public Material mat;
        public Vector4 initial_tint;
        public float initial_max_dist;
        public float initial_white_strength;
    }

    private float m_current_fade = 1.0f;
    public float current_fade { get { return m_current_fade; } }

    void GatherElements(Transform t)
    {
        SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // Reading sr.material gives this renderer its own material instance, so fading it
            // leaves other renderers that share the asset unchanged.
            if (sr.material.shader.name == "Custom/sdfrgb")
            {
                Element e = new Element();
                e.mat = sr.material;
                e.initial_tint = e.mat.GetColor("_Color");
                e.initial_max_dist = e.mat.GetFloat("_MaxDist");
                e.initial_white_strength = e.mat.GetFloat("_WhiteStrength");
                elements.Add(e);
            }
        }

        for (int i = 0; i < t.childCount; ++i)
        {
            GatherElements(t.GetChild(i));
        }
    }

    public void Init()
    {
        // The list is rebuilt from scratch, so calling Init again does not duplicate entries.
        elements = new List<Element>();
        GatherElements(transform);
    }

    public void SetFades(float f)
    {
        m_current_fade = f;
        for (int i = 0; i < elements.Count; ++i)
        {
            Color c = elements[i].initial_tint;
            // Tint alpha is scaled and then clamped: a starting alpha of 0.8 gives 1.0 at fade 1.5
            // and 0.4 at fade 0.5.
            c.a = Mathf.Clamp(c.a * f, 0.0f, 1.0f);
            elements[i].mat.SetColor("_Color", c);
            elements[i].mat.SetFloat("_MaxDist", elements[i].initial_max_dist * f);
            elements[i].mat.SetFloat("_WhiteStrength", elements[i].initial_white_strength * f);
        }
    }

    public void BuildSpriteBatchParameters(Transform spriteTransform, out SpriteBatchParameters parameters)
    {
        // When the transform's forward z is negative the sprite is treated as mirrored, so both
        // the x scale and the rotation are negated.
        float true_direction = Mathf.Sign(spriteTransform.forward.z);

        parameters = new SpriteBatchParameters();
        parameters._QuadPosition = spriteTransform.position;
        parameters._QuadScale = new Vector2(spriteTransform.lossyScale.x * true_direction, spriteTransform.lossyScale.y);
        parameters._ZRotation = spriteTransform.rotation.eulerAngles.z * Mathf.Deg2Rad * true_direction;
        // Only the first gathered element is read, so at least one matching renderer must have
        // been found.
        parameters._MaxDist = elements[0].initial_max_dist * current_fade;
        parameters._WhiteStrength = elements[0].initial_white_strength * current_fade;
        parameters._Color = elements[0].initial_tint;
        parameters._Color.a = Mathf.Clamp(parameters._Color.a * current_fade, 0.0f, 1.0f);
    }
}
