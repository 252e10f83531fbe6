/*
 * Crusher that, while its trigger is active, grows its sliced sprite one unit per step toward max,
 * plays a clang, then shrinks back toward min. Gravity at the tip affects progress. When the pull
 * points against the move, each step is shown for one wait and then undone, so the crusher stalls
 * until gravity changes or the trigger ends. Releasing the trigger stops either phase where it is.
 */
using UnityEngine;
using System.Collections;

public class Crusher : TriggerSinkMonoBehaviour {

	tk2dSlicedSprite sprite;
	Transform t;
	public int min = 16;
	public int max = 80;
	public float secs_between_move = 0.01f;
	
	void Awake () {
		t = transform;
		sprite = GetComponent<tk2dSlicedSprite>();
	}

	// Use this for initialization
	void Start () {
		StartCoroutine(UpAndDown());
	}

	IEnumerator UpAndDown(){
		while (true){
			yield return new WaitForFixedUpdate();
			if (!isTriggered()){
				continue;
			}

			while(isTriggered() && sprite.dimensions.y < max){
				// The tip is dimensions.y/100 world units along local down, so 80 gives 0.8 units.
				Vector2 crusher_tip = (Vector2)t.position-(Vector2)(t.rotation*new Vector3(0, sprite.dimensions.y/100f, 0));
				Debug.DrawLine(t.position, crusher_tip);
				Vector2 pull = GravityManager.GetGravityPull(crusher_tip).normalized;
				Vector2 moving = (Vector2)(-t.up.normalized);
				Vector2 resulting = pull+moving;
				// Both vectors have unit length, so the sum's magnitude is 2cos(θ/2) for angle θ
				// between them. It exceeds 0.8 only when gravity is less than about 133 degrees
				// away from the move direction.
				if (resulting.magnitude > 0.8f){
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y+1);
				} else {
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y+1);
					yield return new WaitForSeconds(secs_between_move);
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y-1);
				}
				yield return new WaitForSeconds(secs_between_move);
			}
			// Played when extension ends, including when it ends because the trigger was released.
			MTSSoundManager.instance.MetallicClang();
			while(isTriggered() && sprite.dimensions.y > min){
				Vector2 crusher_tip = (Vector2)t.position-(Vector2)(t.rotation*new Vector3(0, sprite.dimensions.y/100f, 0));
				Debug.DrawLine(t.position, crusher_tip);
				Vector2 pull = GravityManager.GetGravityPull(crusher_tip).normalized;
				// Retraction moves along local up, so this mirrors the extension test with the
				// opposite direction.
				Vector2 moving = (Vector2)(t.up.normalized);
				Vector2 resulting = pull+moving;
				if (resulting.magnitude > 0.8f){
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y-1);
				} else {
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y-1);
					yield return new WaitForSeconds(secs_between_move);
					sprite.dimensions = new Vector2(sprite.dimensions.x, sprite.dimensions.y+1);
				}
				yield return new WaitForSeconds(secs_between_move);
			}
		}
	}
}
