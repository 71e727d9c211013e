/*
 * Copies the active render texture, or the screen if there is none, into a texture and saves it as
 * a PNG in Application.dataPath. The file is named after the GameObject with the first unused
 * number.
 */
using UnityEngine;
using System.IO;

public class TakePicture : MonoBehaviour {

    public void takePicture() {
        Camera cam = GetComponent<Camera>();
        if (!cam) {
            cam = gameObject.AddComponent<Camera>();
        }

        RenderTexture activeRenderTexture = RenderTexture.active;
        Texture2D _imageOverview;

        if (activeRenderTexture == null) {
            _imageOverview = new Texture2D(Screen.width, Screen.height);
        } else {
            _imageOverview = new Texture2D(activeRenderTexture.width, activeRenderTexture.height);
        }

        // ReadPixels copies from RenderTexture.active, or from the screen when that is null.
        _imageOverview.ReadPixels(new Rect(0, 0, _imageOverview.width, _imageOverview.height), 0, 0);

        int i = 0;

        string imagePattern = Application.dataPath + "/" + gameObject.name + "_{0}.png";

        // For example, if Car_0.png and Car_1.png exist, i stops at 2 and the image is saved as
        // Car_2.png.
        while (File.Exists(string.Format(imagePattern, i))) { i++; }

        File.WriteAllBytes(string.Format(imagePattern, i), _imageOverview.EncodeToPNG());
    }
}
