/*
 * When F1 is pressed, the camera's target render texture is copied into an RGBA32 texture, encoded
 * as PNG and written to a fixed path.
 */
using UnityEngine;
using System.IO;

public class HiResScreenshot : MonoBehaviour
{

	void Start()
	{		
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F1))
		{
			RenderTexture rt = GetComponent<Camera>().targetTexture;
			Texture2D image = new Texture2D(rt.width, rt.height, TextureFormat.RGBA32, false);
			RenderTexture oldRT = RenderTexture.active;
			// ReadPixels reads from the active render texture, so the camera target is made active
			// and the previous one restored.
			RenderTexture.active = rt;
			image.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
			image.Apply();
			RenderTexture.active = oldRT;
			byte[] bytes = image.EncodeToPNG();
			Destroy(image);
			File.WriteAllBytes("c:\\dev\\screenshot.png", bytes);
		}		
	}
}
