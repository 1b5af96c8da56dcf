/*
 * Logs this object's local and world position and then each ancestor's up to the root, once at
 * Start and again on every frame.
 */
using UnityEngine;

public class PrintHierachy : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Debug.Log("START");
        Debug.Log(gameObject.name + " (me) transform.localPosition: " + transform.localPosition + ", transform.position: " + transform.position);
        // The walk climbs parent links until it reaches null above the root; each localPosition is
        // relative to that object's own parent.
        Transform Curr = transform.parent;
        while (Curr != null)
        {
            Debug.Log(Curr.gameObject.name + " (parent) transform.localPosition: " + Curr.transform.localPosition + ", transform.position: " + Curr.transform.position);
            Curr = Curr.parent;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Runs the same chain dump as Start on every frame, so the log grows by one line per
        // ancestor each frame.
        Debug.Log("Update");
        Debug.Log(gameObject.name + " (me) transform.localPosition: " + transform.localPosition + ", transform.position: " + transform.position);
        Transform Curr = transform.parent;
        while (Curr != null)
        {
            Debug.Log(Curr.gameObject.name + " (parent) transform.localPosition: " + Curr.transform.localPosition + ", transform.position: " + Curr.transform.position);
            Curr = Curr.parent;
        }
    }
}
