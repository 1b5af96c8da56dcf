/*
 * Each frame, either eases a frozen enemy toward its frozen velocity or runs the enemy's homing
 * behaviour.
 */
using UnityEngine;

public class Exploder : MonoBehaviour
{
    private enemy enemy_component;
    
    void OnEnable()
    {
        enemy_component = GetComponent<enemy>();
    }

    // Update is called once per frame
    void Update()
    {
        if (enemy_component.is_frozen)
        {
            enemy_component.InterpolateTowardsFrozenVelocity();
            return;
        }

        enemy_component.DoHomingBehaviour();
    }
}
