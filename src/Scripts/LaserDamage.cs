/*
 * Each physics step, casts a 3.2-unit ray along its right axis against layers 8 to 10. It damages
 * the first collider hit, scaled by a per-collider heat that builds while the beam stays on
 * target, and sizes its sprite and end particles to the hit point.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaserDamage : MonoBehaviour {
	private tk2dSlicedSprite slicer;
	private ParticleSystem ps;
	
	public float damagePerSecond = 10;
	
	/// <summary>
	/// Heat per collider starts at 0.1 and grows by 1 per second on target. It falls by 1 per
	/// second otherwise and is dropped below 0.1 or once destroyed, but it only decays on steps
	/// that hit something.
	/// </summary>
	Dictionary<Collider2D, float> recently_hit = new Dictionary<Collider2D, float>();
	
	void Awake () {
		slicer = GetComponent<tk2dSlicedSprite>();
		ps = transform.FindChild("Particle System").GetComponent<ParticleSystem>();
	}
	
	void Start () {
		Zap();
	}
	
	void OnEnable () {
		MTSSoundManager.instance.Laser(this);
		recently_hit.Clear();
	}
	void FixedUpdate () {
		Zap();
	}
	
	void Zap() {
		int mask = 1 << 8 | 1 << 9 | 1 << 10;
		RaycastHit2D hit = Physics2D.Raycast( transform.position, transform.right, 3.2f, mask );
		
		if( hit.collider != null ) {
			if( recently_hit.ContainsKey(hit.collider) ) {
				recently_hit[hit.collider] += 1.0f*Time.deltaTime;
			} else {
				recently_hit[hit.collider] = 0.1f;
			}
			
			// FADE OUT IF IT'S NOT IN THE CURRENT BEAM
			foreach( Collider2D col in new List<Collider2D>(recently_hit.Keys) ) {
				if( col == null ) {
					recently_hit.Remove(col);
				} else if( col != hit.collider )  {
					recently_hit[col] -= 1.0f*Time.deltaTime;
					if( recently_hit[col] < 0.1f ) {
						recently_hit.Remove(col);
					}
				}
			}
			
			// Damage is deltaTime × rate × heat, e.g. 0.02 × 10 × 1 = 0.2 per step.
			hit.collider.SendMessage("ApplyDamage", Time.deltaTime*(damagePerSecond * recently_hit[hit.collider]  ),SendMessageOptions.DontRequireReceiver);
			
			
			float dimension = Mathf.Abs(hit.point.x - this.transform.position.x);
			if( dimension < 0.16f )
				dimension = 0.16f;
			
			slicer.dimensions = new Vector2(dimension*100, slicer.dimensions.y);
			Debug.DrawRay(transform.position, transform.right*dimension, Color.magenta );
			ps.transform.localPosition = new Vector3(dimension,0,0);
			
			ps.renderer.material.color = Color.Lerp(Color.white,Color.red,recently_hit[hit.collider]/2);
			
		} else {
			slicer.dimensions = new Vector2(320, slicer.dimensions.y);
			Debug.DrawRay(transform.position, transform.right*3.2f, Color.magenta );
			ps.transform.localPosition = new Vector3(3.2f,0,0);
		}
	}
}
