/*
 * Boss that dies once every descendant tagged "Watch For Destroyed" is gone, while the ship's
 * buddies comment on the fight. Start collects the watched objects once and runs two independent
 * coroutines. WaitForDeath polls once a second, then spawns a massive explosion and destroys the
 * boss, which runs BossBrain's OnDestroy. BuddyCommentary plays a fixed exchange of lines, then
 * announces the remaining missile turrets and lasers whenever either count changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss1Brain : BossBrain {

	List<GameObject> watch_for_destroyed = new List<GameObject>();

	/// <summary>
	/// Depth-first over all descendants, not only direct children.
	/// </summary>
	void FindDestroyables(Transform search_t){
		foreach (Transform child_t in search_t){
			FindDestroyables(child_t);
			if (child_t.tag == "Watch For Destroyed"){
				watch_for_destroyed.Add(child_t.gameObject);
			}
		}
	}

	// Use this for initialization
	void Start () {
		FindDestroyables(t);
		StartCoroutine(WaitForDeath());
		StartCoroutine(BuddyCommentary());
	}

	IEnumerator WaitForDeath(){
		while (true){
			yield return new WaitForSeconds(1);
			int destroyed_count=0;
			foreach (GameObject g in watch_for_destroyed){
				// Destroyed Unity objects compare equal to null, so this counts destroyed watched
				// objects. With no tagged objects, 0 equals the count and the boss dies at the
				// first poll.
				if (g == null){
					destroyed_count++;
				}
			}
			if (destroyed_count == watch_for_destroyed.Count){
				break;
			}
		}
		yield return new WaitForSeconds(1);
		ExplosionFactory.GetExplosion(ExplosionFactory.ExplosionType.MASSIVE, t.position, t.rotation);
		Destroy(go);
	}

	IEnumerator BuddyCommentary(){
		ShipThrust ship = GameObject.Find("Ship").GetComponent<ShipThrust>();
		yield return new WaitForSeconds(3);
		ship.SayGunBuddy("Hey! He's got two of 'em!");
		yield return new WaitForSeconds(1);
		ship.SayShieldBuddy("Weapon envy?");
		yield return new WaitForSeconds(1);
		ship.SayGunBuddy("It lacks panache.");
		yield return new WaitForSeconds(1);
		ship.SayShieldBuddy("And you don't?");
		yield return new WaitForSeconds(1);
		ship.SayGunBuddy("I lack it with style.");
		yield return new WaitForSeconds(0.5f);
		ship.SayShieldBuddy("...");
		// Starting at zero makes the first poll announce the counts whenever any turret or laser
		// exists.
		int last_turret_count = 0;
		int last_laser_count = 0;
		// Uses real time, so time scale has no effect. The timer resets on every count change, so
		// the hint only appears after 10 seconds without progress.
		float time_of_next_nag = Time.realtimeSinceStartup+10;
		while (true){
			yield return new WaitForSeconds(1);
			int new_turret_count = GetComponentsInChildren<MissileShooterBaddie>().Length;
			int new_laser_count = GetComponentsInChildren<LaserShooterBaddie>().Length;
			if (new_turret_count != last_turret_count ||
			    new_laser_count != last_laser_count){
				ship.SayGunBuddy(new_turret_count+" missile turrets and "+new_laser_count+" lasers to destroy!");
				time_of_next_nag = Time.realtimeSinceStartup+10;
			}
			if (Time.realtimeSinceStartup > time_of_next_nag){
				ship.SayGunBuddy("Shoot out the lasers in front and turrets at the back!");
				time_of_next_nag = Time.realtimeSinceStartup+10;
			}
			// The commentary stops once both counts reach zero; death itself still depends on the
			// watched objects.
			if (new_laser_count == 0 &&
			    new_turret_count == 0){
				break;
			}
			last_turret_count = new_turret_count;
			last_laser_count = new_laser_count;
		}
	}
}
