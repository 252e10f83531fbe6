/*
 * Moves a rigidbody along a named spline path by setting its velocity each physics step to the
 * path displacement since the previous step, optionally turning it to face along the path. The
 * path can wait for a trigger, loop, bend with gravity, turn away from collision contacts and call
 * an end delegate. When the body stays stuck against colliders long enough, this component
 * restores gravity and removes itself. The same spline can be drawn as a tactical preview of where
 * the object will go.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaddieFollowPath : TriggerSinkMonoBehaviour
{
	public string pathName = "smallbaddiepath";
	public float pixelsThruPath = 0f;
	public float movePixelsPerSecond = 1f;
	public bool rotate = true;
	public bool path_affected_by_gravity = true;
	public bool loopPath = false;
	public bool endPathWhenStuck;
	public float rotatepath;

	public bool on_trigger;
	private bool triggered;

	private float lineThickness = 8f;

	private float initialGravitySetting;

	private MTSVectorLineSpline _line;

	/// <summary>
	/// Assigning a line destroys the old one and resets progress. Any pending rotatepath is applied
	/// once, then set to 0.
	/// </summary>
	public MTSVectorLineSpline line {
		get {
			return _line;
		}
		set {
			pixelsThruPath = 0f;
			lastPixelsThruPath = 0f;
			Vectrosity.VectorLine old_line = _line;
			Vectrosity.VectorLine.Destroy (ref old_line);
			_line = value;
			RotatePath(rotatepath);
			rotatepath = 0f;
		}
	}

	private Material lineMaterial;
	private Vector2 start_position;

	private Transform t;
	private Rigidbody2D r2d;
	private float lastPixelsThruPath;
	private Vector2 expected_position;

	private Vector2 moveDirection;

	public delegate void EndPathDelegate (GameObject go);

	private EndPathDelegate end_path_delegate;

	void Awake ()
	{
		t = transform;
		r2d = rigidbody2D;

		// Gravity is off while following the path; it is restored only when the object gets stuck.
		initialGravitySetting = r2d.gravityScale;
		r2d.gravityScale = 0f;
		
		lineMaterial = Resources.Load ("LineDottedMaterial", typeof(Material)) as Material;

		if (line == null) {
			line = myLoadPath (pathName);
		}
	}

	void Start ()
	{
		Init ();
	}

	public void Init ()
	{
		if (line == null) {
			Debug.LogError ("Could not find path called: " + pathName);
			return;
		}
		line.SetColor (MTSTheme.getTheme ().ui_normal);
		line.material = lineMaterial;
		line.lineWidth = lineThickness;
		start_position = t.position;
		lastPixelsThruPath = pixelsThruPath;
		expected_position = start_position;
	}


	private void FixedUpdate ()
	{
		// With on_trigger set, nothing moves until isTriggered first returns true. After that, the
		// triggered latch stays set.
		if (on_trigger && !triggered && !isTriggered ()) {
			return;
		}
		triggered = true;

		if (line != null) {
			pixelsThruPath += movePixelsPerSecond * Time.deltaTime;
			// A looping path wraps the overshoot. Otherwise progress clamps at the end and the
			// delegate fires on every step from then on.
			if (pixelsThruPath >= line.GetLength ()) {
				// the end of the path!
				if (loopPath) {
					pixelsThruPath -= line.GetLength ();
				} else {
					pixelsThruPath = line.GetLength ();
					if (end_path_delegate != null) {
						end_path_delegate (gameObject);
					}
				}
			}
			Vector2 real_current_pos = t.position;
			// Moves the origin by how far the body fell short of the position expected after the
			// last step; aimPoint reflects this shift.
			start_position = start_position + (expected_position - real_current_pos);

			if (path_affected_by_gravity) {
				// The gravity pull turns the path about its current point by the returned value
				// per second.
				float gravity_pull = GravityManager.GetGravityEffect (t.position, r2d.velocity);
				if (gravity_pull != 0f) {
					RotatePath (gravity_pull * Time.deltaTime);
				}
			}
			Vector2 aim = aimPoint ();
			// start_position appears in both terms and cancels, so this is the path displacement
			// from lastPixelsThruPath to pixelsThruPath. For example, 60 px/s at deltaTime 0.02
			// moves 1.2 along the path, and dividing by deltaTime turns that back into a velocity
			// of about 60.
			moveDirection = aim - (line.GetNumPixelsThroughPath (lastPixelsThruPath) + start_position);

			expected_position = t.position + (Vector3)moveDirection;
			r2d.velocity = moveDirection * (1f / Time.deltaTime);


			if (rotate) {
				// Direction from the point 0.2 ahead back to the current point. Only the z and w
				// parts of the look rotation are kept.
				Vector2 rot = line.GetNumPixelsThroughPath (pixelsThruPath) - line.GetNumPixelsThroughPath (pixelsThruPath + 0.2f);
				if (rot != Vector2.zero) {

					Quaternion qr = Quaternion.LookRotation (rot, Vector3.forward);
					qr.x = 0f;
					qr.y = 0f;
					t.rotation = qr;
								
				}
			}

			lastPixelsThruPath = pixelsThruPath;
		}

	}

	/// <summary>
	/// Builds a 2D spline from the iTweenPath on "Paths" with this name, tied to this GameObject's
	/// lifetime. Returns null if no path matches.
	/// </summary>
	public MTSVectorLineSpline myLoadPath (string path_name)
	{
		GameObject path_runner = GameObject.Find ("Paths");
		iTweenPath[] paths = path_runner.GetComponents<iTweenPath> ();
		for (int i =0; i < paths.Length; i++) {
			if (path_name == paths [i].pathName) {
				MTSVectorLineSpline s = new MTSVectorLineSpline (paths [i].nodes.ConvertAll<Vector2> (delegate(Vector3 element) {
					return (Vector2)element;
				}).ToArray ());

				if (loopPath) {
					s.LoopPath (true);
				}
				s.DestroyWhenGameObjectDies (gameObject);
				return s;
			}
		}
		
		return null;
	}

	public Vector2[] myLoadPathRaw (string path_name)
	{
		GameObject path_runner = GameObject.Find ("Paths");
		iTweenPath[] paths = path_runner.GetComponents<iTweenPath> ();
		for (int i =0; i < paths.Length; i++) {
			if (path_name == paths [i].pathName) {
				Vector2[] path_points = new Vector2[paths [i].nodes.Count];
				for (int w = 0; w < paths [i].nodes.Count; w++) {
					// Nodes are rotated about the first node by rotatepath. Returns an empty array
					// if no path matches.
					path_points [w] = MTSVectorLineSpline.RotateAroundPoint (paths [i].nodes [w], paths [i].nodes [0], rotatepath);
				}
				return path_points;
			}
		}
		return new Vector2[]{ };
	}

	public void SetPath (Vector2[] new_path)
	{
		if (line == null) {
			line = new MTSVectorLineSpline (new_path);
			line.LoopPath (loopPath);
		} else {
			// Replacing the points of an existing line keeps the current progress.
			line.spline_points.Clear ();
			line.spline_points.AddRange (new_path);
		}
			
	}

	public Vector2 aimPoint ()
	{
		return line.GetNumPixelsThroughPath (pixelsThruPath) + start_position;
	}

	public void RotatePath (float z_angle)
	{
		if (z_angle != 0f) {
			line.RotatePath (line.GetNumPixelsThroughPath (pixelsThruPath), z_angle);
		}
	}

	public void OnDrawGizmos ()
	{
		Gizmos.color = new Color (1f, 0.5f, 0f);
		if (t == null) {
			t = transform;
		}
		// With no line yet, draws the raw nodes relative to the object. Otherwise draws the whole
		// spline, shifted so the current path point sits on the object.
		if (line == null) {
			Vector2 v2 = t.position;
			Vector2 this_v2 = t.position;
			foreach (Vector2 raw_path in myLoadPathRaw(pathName)) {
				Gizmos.DrawLine (this_v2, raw_path + v2);
				this_v2 = raw_path + (Vector2)t.position;
			}
			if (loopPath) {
				Gizmos.DrawLine (this_v2, v2);
			}
		} else {
			if (start_position == Vector2.zero) {
				start_position = t.position;
			}
			Vector2 diff = (Vector2)t.position - (line.GetNumPixelsThroughPath (pixelsThruPath) - line.GetNumPixelsThroughPath (0));
			Vector2 this_v2 = diff;
			foreach (Vector2 v2_path in line.GetPathSegments (0.01m)) {
				Gizmos.DrawLine (this_v2, v2_path + diff);
				this_v2 = v2_path + diff;
			}
			
		}
	}

	public void OnEndCall (EndPathDelegate still_delegate)
	{
		end_path_delegate = still_delegate;
	}

	public void DrawTacticalPath (float time_of_interest_secs)
	{
		if (on_trigger && !triggered && !isTriggered ()) {
			return;
		}
		float from_pixels = pixelsThruPath;
		// For example, 2 s at 60 px/s shows the path from the current point to 120 pixels further
		// on. fix_points shifts the section so it starts at the object.
		float to_pixels = from_pixels + (time_of_interest_secs * movePixelsPerSecond);
		Vector2 fix_points = (Vector2)t.position - line.GetNumPixelsThroughPath (from_pixels);
		line.active = true;
		line.SetColor (MTSTheme.getTheme ().ui_normal);
		line.material = lineMaterial;
		line.lineWidth = lineThickness;
		line.DrawSectionOfInterest (fix_points, from_pixels, to_pixels, fix_points, r2d.velocity);
	}

	public void HideTacticalPath ()
	{
		line.active = false;
	}

	int hitCount;
	float last_hit;

	void OnCollisionStay2D (Collision2D collision)
	{
		if (endPathWhenStuck) {
			// Hits more than 0.2 s apart restart the count. More than 20 closely spaced stay
			// callbacks restore gravity and remove this component, leaving the body to physics.
			if ((Time.realtimeSinceStartup - last_hit) > 0.2f) {
				hitCount = 0;
			}
			last_hit = Time.realtimeSinceStartup;
			hitCount++;
			if (hitCount > 20) {
				r2d.gravityScale = initialGravitySetting;
				Destroy (this);
			}
		}
	}

	void OnCollisionEnter2D (Collision2D collision)
	{
		foreach (ContactPoint2D contact in collision.contacts) {
			Vector2 v = r2d.velocity.normalized;
			Vector2 cv = (contact.point - (Vector2)t.position).normalized;
			// For each contact, the path turns by 1 when the contact lies at a negative signed
			// angle from the velocity, by -1 when positive, and not at all when aligned.
			float sign = AngleSigned2DSpace (v, cv);
			if (sign < 0) {
				line.RotatePath (t.position, 1f);
			} else if (sign > 0) {
				line.RotatePath (t.position, -1f);
			}
		}
	}

	// http://stackoverflow.com/questions/2150050/finding-signed-angle-between-vectors
	private static float AngleSigned2DSpace (Vector3 v1, Vector3 v2)
	{
		// Signed angle in degrees about +z, from atan2 of the cross and dot products. For example,
		// (1,0) to (0,-1) gives -90.
		Vector3 n = new Vector3 (0f, 0f, 1f);
		return (Mathf.Atan2 (
			Vector3.Dot (n, Vector3.Cross (v1, v2)),
			Vector3.Dot (v1, v2)) * Mathf.Rad2Deg);
	}

}
