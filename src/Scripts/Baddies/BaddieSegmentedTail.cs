/*
 * At start, builds a chain of num_segments hinged bodies trailing below this object. Every link
 * but the last uses segmentPrefab and the last uses tailPrefab. Each link hinges to the previous
 * link's rigidbody, and the first link hinges to this object's rigidbody; both prefabs need a
 * HingeJoint2D and a Rigidbody2D.
 */
using UnityEngine;

public class BaddieSegmentedTail : MonoBehaviour {
	public Transform segmentPrefab;
	public Transform tailPrefab;
	
	public int num_segments = 5;
	public float segment_distance = 0.08f;

	private Transform[] segments;

	void Start () {
		segments = new Transform[num_segments];
		Rigidbody2D last_rigidbody = rigidbody2D;

		for(int i = 0; i < num_segments; i++) {
			// The offset is multiplied by (i+1), so link i sits (i+1)*segment_distance lower and
			// its z is -0.01*(i+1)² deeper; e.g. i=1 gives y -0.16 and z -0.04.
			Vector3 pos = (transform.position + (new Vector3(0, -segment_distance, (i+1) * -0.01f))*(i+1));
			if(i < (num_segments-1))
				segments[i] = Instantiate(segmentPrefab, pos, transform.rotation) as Transform;
			else
				segments[i] = Instantiate(tailPrefab, pos, transform.rotation) as Transform;
			
			HingeJoint2D hinge = segments[i].GetComponent<HingeJoint2D>();
			hinge.connectedBody = last_rigidbody;
			hinge.anchor = new Vector3(0, segment_distance, 0);
			
			last_rigidbody = segments[i].rigidbody2D;
		}
	}

}
