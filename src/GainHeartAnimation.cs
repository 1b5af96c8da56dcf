/*
 * Runs a pooled popup that scales a heart with its count text up from zero to the maximum scale.
 * It then slides it toward the parent rect's size plus the configured offsets while shrinking to
 * the minimum scale, and returns itself to the pool. Both phases are timed with Time.time and
 * eased with SmoothStep. Durations and scales come from the game's UI settings. Set text before
 * the object is activated, because OnEnable reads it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GainHeartAnimation : MonoBehaviour {
    public string text;

	void OnEnable () {
        transform.localScale = Vector3.zero;
        transform.Find("CountBox").GetComponent<Text>().text = text;
        StartCoroutine(AnimRoutine());
    }

    IEnumerator AnimRoutine() {
        UISettings uisettings = game.Instance.ui_settings;
        {
            // Time.time is scaled, so this animation stalls while timeScale is 0.
            float start_time = Time.time;
            while(true) {
                float delta_time = Time.time - start_time;
                // The loop exits without drawing t = 1, so the last frame can fall short of full
                // scale; the next phase starts from max scale anyway.
                if(delta_time > uisettings.big_heart_scale_time) {
                    break;
                }

                float t = delta_time / uisettings.big_heart_scale_time;
                t = Mathf.SmoothStep(0f, 1f, t);

                transform.localScale = Vector3.one * uisettings.big_heart_max_scale * t;

                yield return new WaitForEndOfFrame();
            }
        }

        RectTransform rt = GetComponent<RectTransform>();
        Rect parent_rect = transform.parent.GetComponent<RectTransform>().rect;
        {
            float start_time = Time.time;
            Vector2 start_pos = rt.anchoredPosition;
            while(true) {
                float delta_time = Time.time - start_time;
                if(delta_time > uisettings.big_heart_move_time) {
                    break;
                }

                float t = delta_time / uisettings.big_heart_move_time;
                t = Mathf.SmoothStep(0f, 1f, t);

                // The target treats the parent's width and height as a position; for example, an
                // 800×600 parent with offsets (-40, -40) gives (760, 560).
                rt.anchoredPosition = Vector2.Lerp(start_pos, parent_rect.size + new Vector2(uisettings.big_heart_x_offset, uisettings.big_heart_y_offset), t);
                transform.localScale = Vector3.Lerp(Vector3.one * uisettings.big_heart_max_scale, Vector3.one * uisettings.big_heart_min_scale, t);

                yield return new WaitForEndOfFrame();
            }
        }

        // Returned to the pool rather than destroyed, so OnEnable runs again when it is reused.
        Pools.Free(gameObject);
    }
}
