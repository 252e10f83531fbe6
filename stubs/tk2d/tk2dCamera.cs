// Stand-in for 2D Toolkit's tk2dCamera (not 2D Toolkit's code): ZoomFactor zooms the Camera on the same object.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    float zoom = 1f, baseSize = -1f;

    public float ZoomFactor
    {
        get { return zoom; }
        set
        {
            Camera cam = GetComponent<Camera>();
            if (cam != null)
            {
                if (baseSize < 0) baseSize = cam.orthographicSize * zoom;
                cam.orthographicSize = baseSize / Mathf.Max(value, 0.0001f);
            }
            zoom = value;
        }
    }
}
