/*
 * Logs lifecycle callbacks for an object created at runtime. On its first Update the first
 * instance bumps the static counter and clones its own GameObject. The clone's Awake then sees a
 * counter above zero, marks itself as spawned, and logs Awake, Start, Update and FixedUpdate with
 * the frame number.
 */
using UnityEngine;

public class TestLoad : MonoBehaviour
{

    static int num_spawned = 0;
    bool is_spawned;

    void Awake()
    {
        is_spawned = num_spawned > 0;
        if (is_spawned)
        {
            Debug.Log(Time.frameCount.ToString() + ": Awake");
        }
    }

	void Start ()
    {
        if (is_spawned)
        {
            Debug.Log(Time.frameCount.ToString() + ": Start");
        }
	}
	
	void Update ()
    {
        if (is_spawned)
        {
            Debug.Log(Time.frameCount.ToString() + ": Update");
        }
        else if (num_spawned == 0)
        {
            // The counter is raised before cloning, so the clone marks itself as spawned and never
            // clones again.
            ++num_spawned;
            Debug.Log("Instantiating");
            Instantiate(gameObject);
            Debug.Log("Done!");
        }
	}

    void FixedUpdate()
    {
        if (is_spawned)
        {
            Debug.Log(Time.frameCount.ToString() + ": FixedUpdate");
        }
    }
}
