using UnityEngine;

public class ResizeToFitCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Vector3 topLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));
		Vector3 botRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));

		// x gets the visible world width and z the visible height, so the object spans the main
		// camera's view.
		Vector3 scale = transform.localScale;
		scale.x = botRight.x - topLeft.x;
		scale.z = topLeft.y - botRight.y;
		transform.localScale = scale;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
