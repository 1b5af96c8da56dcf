using UnityEngine;

public class TestSpriteBounds : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Vector2 sizeInPixels = GetComponent<SpriteRenderer>().sprite.rect.size;

        // get the number of units the sprite is of the total units of the entire screen
        Vector2 sizeInWorld = sizeInPixels/ GetComponent<SpriteRenderer>().sprite.pixelsPerUnit;

        Vector3 adjustedSize = sizeInWorld;

        adjustedSize.x *= transform.lossyScale.x;
        adjustedSize.y *= transform.lossyScale.y;

        // these are hacks that only work with ortho cameras
        Vector3 adjutedSizeScreenView = 0.5f * adjustedSize / Camera.main.orthographicSize;
        adjutedSizeScreenView.x /= Camera.main.aspect;

        Vector3 pixelSize = new Vector3(adjutedSizeScreenView.x * Camera.main.pixelWidth, adjutedSizeScreenView.y * Camera.main.pixelHeight, 0.0f);

        // world view is relative to screen size
        
        Debug.Log(string.Format("World size: {0}, Screen size: {1}, Pixel size: {2}", adjustedSize, adjutedSizeScreenView, pixelSize));
    }
}
