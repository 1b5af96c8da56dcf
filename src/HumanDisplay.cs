/*
 * Shows one icon per human the spawner tracks, with a sprite chosen by state. It runs in the
 * editor, where m_human_states can be set by hand; in play with a level loaded, the states are
 * read from the spawner each frame. The children of Container/Humans are matched to the state
 * count by freeing or cloning child 0, so at least one child must exist. The container is hidden
 * when there are no states, and the height follows the grid's preferred height.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class HumanDisplay : MonoBehaviour {
    public Sprite m_incoming_man_sprite;
    public Sprite m_collected_man_sprite;
    public Sprite m_killed_man_sprite;

    public Spawner.EHumanState[] m_human_states;

    Transform m_container;
    Transform m_humans;

    void Start () {

    }

    void Update () {
        if(Application.isPlaying && game.CurrentLevel != null) {
            m_human_states = game.Spawner.m_humans;
        }

        if(m_container == null) {
            m_container = transform.Find("Container");
        }
        if(m_humans == null) {
            m_humans = m_container.Find("Humans");
        }

        if(m_human_states == null || m_human_states.Length == 0) {
            m_container.gameObject.SetActive(false);
        }else {
            m_container.gameObject.SetActive(true);

            // A positive diff removes children from the front; a negative diff clones the first
            // child, so 3 children and 5 states add two.
            int diff = m_humans.childCount - m_human_states.Length;
            for(; diff > 0; diff--) {
                if(Application.isPlaying) {
                    Pools.Free(m_humans.GetChild(0).gameObject);
                }else {
                    DestroyImmediate(m_humans.GetChild(0).gameObject);
                }
            }
            for(; diff < 0; diff++) {
                Pools.Alloc(m_humans.GetChild(0).gameObject, m_humans, Pools.AllocFlags.ACTIVATE);
            }

            for(int i=0; i<m_human_states.Length; i++) {
                Image image = m_humans.GetChild(i).GetComponent<Image>();

                // Any other state leaves the image's current sprite in place.
                if(m_human_states[i] == Spawner.EHumanState.Incoming) {
                    image.sprite = m_incoming_man_sprite;
                }else if(m_human_states[i] == Spawner.EHumanState.Killed) {
                    image.sprite = m_killed_man_sprite;
                }else if(m_human_states[i] == Spawner.EHumanState.Saved) {
                    image.sprite = m_collected_man_sprite;
                }
            }
        }

        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_humans.GetComponent<GridLayoutGroup>().preferredHeight);
    }
}
