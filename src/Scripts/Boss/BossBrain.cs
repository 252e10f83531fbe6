/*
 * Base for bosses. On Awake it finds the ship, starts this boss's music and pauses the ship's
 * movement. On destroy it ends the music and, if the ship still exists, resumes the ship's
 * movement.
 */
using UnityEngine;

public class BossBrain : MonoBehaviour {
	public MTSSoundManager.AvailableMusic boss_music;
	/// <summary>
	/// Cached in Awake for subclasses, which can use them from Start onward.
	/// </summary>
	protected GameObject go;
	protected Transform t;
	protected ShipThrust ship;

	void Awake(){
		ship = GameObject.Find("Ship").GetComponent<ShipThrust>();
		go = gameObject; t = transform;
		MTSSoundManager.instance.BossMusic(boss_music, false);
		ship.BossPauseMovement();
	}
	void OnDestroy(){
		MTSSoundManager.instance.EndBossMusic();
		if( ship ) ship.BossUnpauseMovement();
	}
}
