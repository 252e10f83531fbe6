/*
 * Spawns one Laser beam from Resources under the ForwardGun child, turned 90 degrees and inactive.
 * After an opening fireTime pause, it switches the beam off for rechargeTime and on for fireTime,
 * endlessly.
 */
using UnityEngine;
using System.Collections;

public class LaserShooterBaddie : MonoBehaviour {
	public float fireTime = 0.5f;
	public float rechargeTime = 2.0f;
	
	private GameObject laserPrefab;
	private GameObject laser;
	private Transform anchorForwardGun;
	
	void Awake () {
		laserPrefab = Resources.Load("Laser") as GameObject;
		
		if( laserPrefab == null ) {
			Debug.LogError("UNABLE TO LOAD LASER PREFAB!");
		}
	}
	
	// Use this for initialization
	void Start () {
		// Anchors
		anchorForwardGun = transform.FindChild("ForwardGun");
		
		// Needs a ForwardGun child. Parenting the beam to it makes the beam follow the gun.
		laser = Instantiate( laserPrefab, anchorForwardGun.position, anchorForwardGun.rotation ) as GameObject;
		laser.transform.parent = anchorForwardGun;
		laser.transform.localEulerAngles += new Vector3(0,0,90);
		laser.gameObject.SetActive(false);
		
		StartCoroutine( FiringPattern() );
	}
	
	IEnumerator FiringPattern() {
		laser.SetActive(false);
		yield return new WaitForSeconds(fireTime);
		
		while( true ) {
			laser.SetActive(false);
			yield return new WaitForSeconds(rechargeTime);
			laser.SetActive(true);
			yield return new WaitForSeconds(fireTime);
		}
	}
}
