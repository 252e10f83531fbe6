/*
 * Tracks an enemy's health, lowering it through SendMessage "ApplyDamage" calls and by collision
 * impact speed. It flashes red when health changes and, at zero, explodes, counts the kill and
 * destroys the object. LateUpdate runs the health check after the frame's damage has been applied.
 * DrawTacticalPath outlines the collider on screen as a spline whose segment brightness follows
 * shieldProfile.
 */
using UnityEngine;

public class BaddieDamageModel : MonoBehaviour
{

	public bool nano_dust;
	public bool enable_children_on_death;
	public bool gravity_on_hit;
	public float startingHealth = 5f;
	public float impactDamageMultiplier = 1f;
	public ExplosionFactory.ExplosionType explosion = ExplosionFactory.ExplosionType.MEDIUM;

	public float[] shieldProfile;

	private float health;
	private bool dead;
	private Transform t;
	private Camera cam;
	private MTSTheme theme;
	private float last_health;
	private int clear_on_frame;

	public float shieldRadius = 20f;
	private Vectrosity.VectorLine shieldLine;

	void Awake ()
	{
		t = transform;
		cam = Camera.main;
		theme = MTSTheme.getTheme ();
		// health is still 0 here; Start sets the real starting value for both fields.
		last_health = health;
		// Logs an error when the GameObject carries more than one polygon or box collider.
		if (GetComponents<PolygonCollider2D> ().Length > 1) {
			Debug.LogError ("TK2D BUG: Too Many Colliders! Set to force none and back! " + name);
		}
		if (GetComponents<BoxCollider2D> ().Length > 1) {
			Debug.LogError ("TK2D BUG: Too Many Colliders! Set to force none and back! " + name);
		}
	}

	void Start ()
	{
		health = startingHealth;
		last_health = health;
	}

	void ApplyDamage (float amount)
	{
		health -= amount;
	}

	void LateUpdate ()
	{
		HandleNoHealth ();
	}

	void OnCollisionEnter2D (Collision2D collision)
	{
		if (gravity_on_hit) {
			rigidbody2D.gravityScale = 10f;
		}
		if (!collision.collider.CompareTag ("IgnoreImpactDamage")) {
			// Impact damage is relative speed times the multiplier. For example, 4 units/s with
			// multiplier 0.5 removes 2 health.
			health -= (collision.relativeVelocity.magnitude * impactDamageMultiplier);
		}
	}

	private void HandleNoHealth ()
	{
		// The red flash set when health changes is cleared two frames later.
		if (Time.frameCount == clear_on_frame) {
			renderer.material.SetColor ("_FlashColor", Color.clear);
		}
		if (last_health != health) {
			renderer.material.SetColor ("_FlashColor", Color.red);
			clear_on_frame = Time.frameCount + 2;
			last_health = health;
		}

		if (!dead && health <= 0f) {
			// Direct children are detached and activated so they outlive the Destroy below.
			// GetComponentsInChildren(true) also returns inactive children.
			if (enable_children_on_death) {
				rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.None;
				foreach (Transform child_t in GetComponentsInChildren<Transform>(true)) {
					if (child_t != t) {
						if (child_t.parent == t) {
							child_t.parent = null;
							child_t.gameObject.SetActive (true);
						}
					}
				}
			}
			// Objects whose name starts with "ShootableBlock" count as broken bricks; every other
			// one counts as a kill.
			if (name.StartsWith ("ShootableBlock")) {
				ShipThrust.achievements.bricks_broken++;
			} else {
				ShipThrust.achievements.kills++;
			}
			ExplosionFactory.GetExplosion (explosion, t.position, t.rotation);
			if (nano_dust) {
				NanoDustFactory.GetNanoDust (t.position, t.rotation);
			}
			dead = true;
			Destroy (gameObject);
		}
	}


	public void OnDrawGizmos ()
	{
		if (t != null) {
			Gizmos.color = Color.green;
			// The bar width is 0.1 scaled by the fraction of health left. For example, 2.5 of 5
			// health gives 0.05.
			Gizmos.DrawCube (t.position, new Vector3 (0.1f / startingHealth * health, 0.05f, 0.1f));
		}
	}

	public void DrawTacticalPath (float _time_of_interest_secs)
	{
		if (shieldProfile.Length == 0)
			return;
		if (shieldLine == null) {
			shieldLine = new Vectrosity.VectorLine ("Shield Profile", new Vector2[theme.shieldLineLines + 1], theme.shieldLineMaterial, theme.shieldLineThickness, Vectrosity.LineType.Continuous, Vectrosity.Joins.Weld);
			shieldLine.active = false;
			Vectrosity.VectorManager.ObjectSetup (gameObject, shieldLine, Vectrosity.Visibility.None, Vectrosity.Brightness.None);
		}
		
		// The outline is built only while hidden, so it keeps the position from when it was first
		// shown until HideTacticalPath clears it.
		if (!shieldLine.active) {
			Vector2[] shield_screen_points = null;
			BoxCollider2D bc2d = GetComponent<BoxCollider2D> ();
			if (bc2d) {
				shield_screen_points = new Vector2[4];
				float w = bc2d.size.x / 2f;
				float h = bc2d.size.y / 2f;
				// Box corners in local space are rotated, offset by the collider center and the
				// position, then converted to screen points.
				shield_screen_points [0] = cam.WorldToScreenPoint ((Vector2)t.position + bc2d.center + (Vector2)(t.rotation * new Vector2 (-w, -h)));
				shield_screen_points [1] = cam.WorldToScreenPoint ((Vector2)t.position + bc2d.center + (Vector2)(t.rotation * new Vector2 (-w, h)));
				shield_screen_points [2] = cam.WorldToScreenPoint ((Vector2)t.position + bc2d.center + (Vector2)(t.rotation * new Vector2 (w, h)));
				shield_screen_points [3] = cam.WorldToScreenPoint ((Vector2)t.position + bc2d.center + (Vector2)(t.rotation * new Vector2 (w, -h)));
			} else {
				PolygonCollider2D pc2d = GetComponent<PolygonCollider2D> ();
				if (pc2d) {
					shield_screen_points = new Vector2[pc2d.points.Length];
					for (int i = 0; i < shield_screen_points.Length; i++) {
						// Polygon points are rotated and moved to the object's position before
						// conversion.
						shield_screen_points [i] = cam.WorldToScreenPoint ((Vector2)t.position + (Vector2)(t.rotation * pc2d.points [i]));
					}
				}
			}
			if (shield_screen_points != null) {
				shieldLine.MakeSpline (shield_screen_points, theme.shieldLineLines, 0, true);
				shieldLine.active = true;
				shieldLine.SetTextureScale (1f);
				shieldLine.SetColor (theme.ui_normal);
				
				Color[] c = new Color[theme.shieldLineLines];
				for (int i =0; i < theme.shieldLineLines; i++) {
					// Maps segment i to the nearest shieldProfile entry. For example, with 5
					// entries and 8 segments, i=4 gives Lerp(0,4,0.5)=2.
					int index = Mathf.RoundToInt (Mathf.Lerp (0f, (float)(shieldProfile.Length - 1), (1f * i) / theme.shieldLineLines));
					c [i] = theme.ui_normal * shieldProfile [index];
				}
				shieldLine.SetColorsSmooth (c);
				
				shieldLine.Draw ();
			}
		}
	}

	public void HideTacticalPath ()
	{
		if (shieldLine != null) {
			shieldLine.active = false;
		}
	}
}
