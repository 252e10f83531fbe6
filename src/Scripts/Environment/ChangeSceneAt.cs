/*
 * Loads scene_name once the camera's x passes the marker's position plus change_offset, clearing
 * all menu buttons first. The watch starts only if the camera begins left of the marker itself, so
 * entering a scene already past it does not change scene.
 */
using UnityEngine;
using System.Collections;

public class ChangeSceneAt : MonoBehaviour {
	public string scene_name;
	public Vector2 change_offset;
	
	Vector3 change_position;
	Transform cam_t;
	ShipThrust ship;
	Transform t;
	
	void Start () {
		t = transform;
		
		GameObject g = GameObject.Find ("Ship");
		cam_t = Camera.main.transform;
		ship = g.GetComponent<ShipThrust>();
		change_position = t.position+(Vector3)change_offset;
		
		// The test uses the marker's position, not change_position, so an offset to the left can
		// still trigger even after the camera starts past the offset line.
		if (cam_t.position.x < t.position.x){
			StartCoroutine(SceneWarpAtPos());
		}
	}

	IEnumerator SceneWarpAtPos(){
		// Polls once per physics step.
		while (change_position.x > cam_t.position.x){
			yield return new WaitForFixedUpdate();
		}
		MTSButton.Manager.RemoveAllButtons ();
		Application.LoadLevel (scene_name);
	}
	
	void OnDrawGizmos(){
		if (t == null) t = transform;
		Gizmos.color = Color.yellow;
		// The yellow gizmo line marks the actual change position, 20 units tall.
		Vector3 start = t.position+(Vector3)change_offset-new Vector3(0f, 10f, 0f);
		Vector3 end = t.position+(Vector3)change_offset+new Vector3(0f, 10f, 0f);
		Gizmos.DrawLine(start, end);
	}
}
