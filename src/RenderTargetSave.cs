/*
 * SavePNG reads the assigned render texture into an RGB24 texture, which drops alpha, and writes
 * it as a PNG named saveName under the persistent data path.
 */
using UnityEngine;
using System.IO;

public class RenderTargetSave : MonoBehaviour
{
    public RenderTexture renderTextureToSave = null;
    public string saveName;

    public void SavePNG()
    {
        var oldRT = RenderTexture.active;
        // ReadPixels reads from the active render texture, so the target is swapped in here and
        // the previous one restored at the end.
        RenderTexture.active = renderTextureToSave;

        Texture2D image = new Texture2D(renderTextureToSave.width, renderTextureToSave.height, TextureFormat.RGB24, false);
        image.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
        byte[] bytes = image.EncodeToPNG();
        Destroy(image);
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, saveName), bytes);

        RenderTexture.active = oldRT;
    }

}
