using UnityEngine;

/// <summary>
/// Runs in edit mode; with m_is_editing set it only recaches pivot positions instead of posing the
/// parts.
/// </summary>
[ExecuteInEditMode]
public class BossShooterSide : MonoBehaviour
{
    // State
    public bool         m_is_editing;
    public bool         m_is_template;
    public bool         m_is_dead;

    // Parts
    public GameObject   m_body;
    public GameObject   m_gun;
    public GameObject   m_arm;
    public GameObject   m_antenna;

    // Pivots
    public GameObject   m_arm_attach_pivot;
    public GameObject   m_gun_attach_pivot;
    public GameObject   m_antenna_attach_pivot;
    public GameObject   m_bullet_spawn_pivot;
    
    // Positions
    public Vector3      m_armspace_arm_attach_pos;
    public Vector3      m_bodyspace_arm_attach_pos;
    public Vector3      m_bodyspace_initial_gun_attach_pos; // The initial gun attachment point in body space
    public Vector3      m_gunspace_gun_attach_pos;
    public float        m_bodyspace_arm_length;
    
    // Gun folding animation
    public float        m_gun_folded_rotation;  // When the gun has folded up and out (local rotation from body)
    public float        m_gun_fold_interpolator;// 0.0 -> 1.0
    
    // Recoil animation
    public float        m_recoil;               // Offset for gun sprite. Set by external

    private float       m_dead_time;            // How long we've been dead
    private Transform   m_gun_sprite;           

    public Vector3 worldspace_arm_attach_pos
    {
        get { return m_body.transform.TransformPoint(m_bodyspace_arm_attach_pos); }
    }
    public Vector3 worldspace_initial_gun_attach_pos
    {
        get { return m_body.transform.TransformPoint(m_bodyspace_initial_gun_attach_pos); }
    }
    public Vector3 worldspace_current_gun_attach_pos
    {
        get { return m_gun.transform.TransformPoint(m_gunspace_gun_attach_pos); }
    }
    
    public void OnEnable()
    {
        // The body is our parent
        m_body = transform.parent.gameObject;

        // Pivots are cached only while editing, so a side enabled again in play keeps its
        // initial gun attach point.
        if (m_is_editing)
            RefreshPivots();
        m_gun_sprite = m_gun.transform.Find("Sprite");
    }

	private void Update()
    {
        if (m_is_editing)
        {
            // Refresh our cached pivot positions
            RefreshPivots();
        }
        else
        {
            // Calculate our target positions
            Vector3 bodyspace_initial_offset = m_bodyspace_initial_gun_attach_pos - m_bodyspace_arm_attach_pos;
            
            //  1) Target the gun's attachment position to a point X degrees around our base.
            Vector3 bodyspace_offset = Quaternion.AngleAxis(m_gun_folded_rotation * m_gun_fold_interpolator * Flip(), Vector3.forward) * bodyspace_initial_offset;
            Vector3 bodyspace_target_position = m_bodyspace_arm_attach_pos + bodyspace_offset;
            Vector3 worldspace_target_position = m_body.transform.TransformPoint(bodyspace_target_position);
            Vector3 body_relative_target_offset = worldspace_target_position - worldspace_current_gun_attach_pos;
            
            //  2) The gun should point in the direction of the player
            m_gun.transform.position += body_relative_target_offset;
            // This vector points from the player to the gun, and with no gun instance the origin
            // is used.
            Vector3 gun_towards_player_dir = m_gun.transform.position - (gun.instance != null ? gun.instance.transform.position : Vector3.zero);
            
            if (!m_is_dead)
            {
                m_dead_time = 0.0f;
            }
            else
            {
                m_dead_time += Time.deltaTime;
                Vector3 wobbling_body_vector = (m_body.transform.up + Flip() * m_body.transform.right * 0.15f * Mathf.Sin(Time.time * 3f + Flip())).normalized;

                // Blends to the wobble over the first second of death, matching the eye code.
                gun_towards_player_dir = Vector3.Lerp(gun_towards_player_dir, wobbling_body_vector, Mathf.Clamp01(m_dead_time)).normalized;
            }

            // Rotating about the gun's own origin moves its attach point, so the offset is
            // recomputed and applied a second time.
            m_gun.transform.rotation = Quaternion.FromToRotation(Vector3.up, gun_towards_player_dir);
            body_relative_target_offset = worldspace_target_position - worldspace_current_gun_attach_pos;
            m_gun.transform.position += body_relative_target_offset;
            
            //  3) The arm should now be adjusted to fit.
            Vector3 gun_arm_offset  = (worldspace_current_gun_attach_pos - worldspace_arm_attach_pos);
            // The arm's local left axis is aimed along the attach-to-gun line, mirrored by Flip
            // for a left-facing side.
            m_arm.transform.rotation = Quaternion.FromToRotation(Vector3.left, gun_arm_offset * Flip());
            Vector3 arm_pos_offset = worldspace_arm_attach_pos - m_arm.transform.TransformPoint(m_armspace_arm_attach_pos);
            // After rotating, the arm is shifted so its own attach pivot lands back on the body's
            // attach point.
            m_arm.transform.position += arm_pos_offset;
            
            // 4) Offset the gun sprite by its recoil.
            m_gun_sprite.transform.localPosition = new Vector3(0.0f, m_recoil, 0.0f);
        }
    }

    public void OnDrawGizmos()
    {
        // Debug draw our parts pivots back to the parent's root, we're kinda hanging there.
        GizmoUtils.PushColour(Color.red);
        GizmoUtils.DrawCross2D(0.25f, worldspace_arm_attach_pos);
        GizmoUtils.DrawCross2D(0.25f, worldspace_initial_gun_attach_pos);
        GizmoUtils.DrawLine2D(worldspace_arm_attach_pos, worldspace_initial_gun_attach_pos);
        GizmoUtils.PopColour();

        GizmoUtils.PushColour(Color.blue);
        GizmoUtils.DrawCross2D(0.25f, worldspace_current_gun_attach_pos);
        GizmoUtils.DrawLine2D(worldspace_arm_attach_pos, worldspace_current_gun_attach_pos);
        GizmoUtils.PopColour();

        Vector3 bodyspace_initial_offset = m_bodyspace_initial_gun_attach_pos - m_bodyspace_arm_attach_pos;
        // Yellow marks the fully folded target, so the fold interpolator is ignored here.
        Vector3 bodyspace_offset = Quaternion.AngleAxis(m_gun_folded_rotation * Flip(), Vector3.forward) * bodyspace_initial_offset;
        Vector3 bodyspace_full_deployed_pos = m_bodyspace_arm_attach_pos + bodyspace_offset;
        Vector3 worldspace_target_position = m_body.transform.TransformPoint(bodyspace_full_deployed_pos);
        
        GizmoUtils.PushColour(Color.yellow);
        GizmoUtils.DrawCross2D(0.25f, worldspace_target_position);
        GizmoUtils.DrawLine2D(worldspace_arm_attach_pos, worldspace_target_position);
        GizmoUtils.PopColour();
    }

    public void RefreshPivots()
    {
        // Each pivot is stored in the space of the part it moves with, so later poses can be
        // recovered from any transform.
        m_armspace_arm_attach_pos = m_arm.transform.InverseTransformPoint(m_arm_attach_pivot.transform.position);
        m_bodyspace_arm_attach_pos = m_body.transform.InverseTransformPoint(m_arm_attach_pivot.transform.position);
        m_bodyspace_initial_gun_attach_pos = m_body.transform.InverseTransformPoint(m_gun_attach_pivot.transform.position);
        m_gunspace_gun_attach_pos = m_gun.transform.InverseTransformPoint(m_gun_attach_pivot.transform.position);

        // Stored for reference only; nothing shown reads it.
        m_bodyspace_arm_length = (m_bodyspace_initial_gun_attach_pos - m_bodyspace_arm_attach_pos).magnitude;
    }
    
    // Could be -ve if we're facing left (due to internal flipping)
    private float Flip()
    {
        // Uses world scale, so a negative x scale on any ancestor mirrors the fold rotation and
        // arm direction.
        return transform.lossyScale.x < 0.0f ? -1 : 1;
    }
}
