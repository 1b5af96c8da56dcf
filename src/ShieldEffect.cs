/*
 * Sets a mesh shield's strength and its radius, half its world x scale, before each render. The
 * strength moves at 10 per second toward 1 while the owner's shield level is positive and toward 0
 * otherwise. Outside play mode it stays at full strength.
 */
using UnityEngine;
[ExecuteInEditMode]
public class ShieldEffect : MonoBehaviour
{
    DamageReceiver damage_receiver;
    void OnEnable()
    {
        damage_receiver = Utils.FindParentWithComponent<DamageReceiver>(gameObject);
        shield_level = 1.0f;
    }
    float shield_level;
    void OnWillRenderObject()
    {
        float target = 1.0f;
        if (damage_receiver != null && Application.isPlaying)
        {
            target = damage_receiver.shield_level > 0.0f ? 1 : 0;
        }
        shield_level = Mathf.MoveTowards(shield_level, target, Time.deltaTime * 10);
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        props.SetFloat("_Radius", Mathf.Abs(transform.lossyScale.x) * 0.5f);
        props.SetFloat("_Strength", shield_level);

        GetComponent<MeshRenderer>().SetPropertyBlock(props);
    }
}
