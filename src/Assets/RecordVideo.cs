/*
 * Saves a screenshot after each camera render to numbered PNG files in persistentDataPath, at most
 * FPS times per second of real time. The capture texture is allocated once, at the screen size
 * present in Awake.
 */
using UnityEngine;
using System.IO;

public class RecordVideo : MonoBehaviour
{
    public bool grab = true;
    private int counter;
    public float FPS = 12;     // Frames per second to film at.

    private Texture2D tex;
    private float lastFrameTime;

    public void Awake()
    {
        tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
    }

    public void OnPostRender()
    {
        if (Time.realtimeSinceStartup - lastFrameTime >= (1f / FPS))
        {
            lastFrameTime = Time.realtimeSinceStartup;
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
            byte[] b = tex.EncodeToPNG();

            // D3 pads the counter to three digits (movie000.png, movie001.png). FileMode.Create
            // overwrites any existing file of that name.
            using (var s = new FileStream(Path.Combine(Application.persistentDataPath, "movie" + (counter++).ToString("D3") + ".png"), FileMode.Create))
            {
                s.Write(b, 0, b.Length);
            }
        }
    }
}
