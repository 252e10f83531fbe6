/*
 * Circular force field that lasts about five seconds. It registers with GravityManager on Start
 * and, each physics step, pushes or pulls every overlapping 2D rigidbody that has no
 * BaddieFollowPath. It then blinks out, destroys itself and unregisters in OnDestroy.
 * GetPullEffect and GetAngleOfEffect are public queries that callers can use without the well
 * applying any force.
 */
using UnityEngine;
using System.Collections;

public class GravityWell : MonoBehaviour {
	private Transform waves;
	private tk2dSpriteAnimator sprite;

	public float power = 1000.0f;

	private float _radius = 60.0f;
	/// <summary>
	/// Scales the wave sprite so its diameter tracks the radius, e.g. 60 gives 120/160*100 = 75.
	/// Before Awake, waves is null, so only the field is stored.
	/// </summary>
	public float radius { get { return _radius; } set { 
			_radius = value;
			if( waves != null )
				waves.localScale = new Vector3(_radius*2/160,_radius*2/160,1)*100;
		} }


	private Transform t;

	void Awake () {
		t = this.transform;
		waves = t.FindChild("GravWaves");
	}

	void Start () {
		GravityManager.AddGravityWell(this);
		sprite =  t.FindChild("GravWaves").GetComponent<tk2dSpriteAnimator>();
		if( power < 0)
			sprite.Play("GravWave");
		else
			sprite.Play("GravBubble");

		StartCoroutine( timeOut() );
	}

	void FixedUpdate () {
		Collider2D[] cols = Physics2D.OverlapCircleAll(t.position,radius);

		foreach( Collider2D col in cols ) {
			if( col && col.rigidbody2D ) {
				ApplyGravityToNonBFP(col.rigidbody2D);
			}
		}

	}

	/// <summary>
	/// Waits time-1 seconds, then makes ten 0.1 s visibility toggles, so the default total is 5 s.
	/// The even toggle count leaves the renderer as it started.
	/// </summary>
	IEnumerator timeOut( float time = 5.0f ) {
		yield return new WaitForSeconds(time-1.0f);
		
		int blinks = 0;
		while( blinks < 10 ) {
			sprite.renderer.enabled = !sprite.renderer.enabled;
			yield return new WaitForSeconds(0.1f);
			blinks++;
		}
		
		GameObject.Destroy(gameObject);
	}
	
	public Vector2 GetPullEffect( Vector2 current_position ) {
		// Positive power points the result away from the well and negative power points it toward
		// the well. Its length is |power| at any distance, or zero at the exact center.
		Vector2 due = t.position - (Vector3)current_position;
		due = due.normalized*-power;
		
		return due;
	}
	
	public float GetAngleOfEffect( Vector2 current_position, Vector2 current_velocity ) {
		Vector2 due_direction = t.position - (Vector3)current_position;
		if( power > 0) {
			due_direction = -due_direction;
		}
		
		current_velocity.Normalize();
		due_direction.Normalize();
		
		float angle = 180;
		// The turn limit shrinks linearly from 180 degrees at the center to 0 at the rim, e.g.
		// radius 60 at distance 30 gives 90. Outside the radius it goes negative.
		angle *=  (radius - Vector2.Distance(t.position,current_position) ) / radius;
		
		Vector2 topatch = Vector3.RotateTowards( current_velocity, due_direction,Mathf.Deg2Rad * angle,1 );
		topatch.Normalize();
		float towards = AngleSigned(current_velocity, topatch, new Vector3(0,0,1) + (Vector3)current_velocity);
		return towards;
	}
	
	public void ApplyGravityToNonBFP( Rigidbody2D rb ) {
		BaddieFollowPath bfp = rb.GetComponent<BaddieFollowPath>();
		if( bfp == null ) {
			rb.AddForce( GetPullEffect(rb.transform.position)*Time.deltaTime );
		}
	}
	
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n){
		return Mathf.Atan2((Vector3.Dot(n, Vector3.Cross(v1, v2))),(Vector3.Dot(v1, v2))) * 180.0f / Mathf.PI;
	} 
	
	void OnDrawGizmos() {
		Gizmos.DrawWireSphere(transform.position,radius);
	}
	
	void OnDestroy() {
		GravityManager.RemoveGravityWell(this);
	}
}
