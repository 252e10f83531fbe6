/*
 * Save point that fires when the camera reaches its x. It saves only if no current checkpoint
 * object is found or the current one is not further right. Before saving, it compares score,
 * nanodust and health with any state saved for this checkpoint's name. A lower score or nanodust
 * is reset to the saved value, and the comparison is appended to the notification. After saving,
 * it waits until loadout adjustment ends, then notifies.
 */
using UnityEngine;
using System.Collections;

public class Checkpoint : MonoBehaviour {

	[HideInInspector]
	public Transform t;
	Transform cam_t;
	ShipThrust ship;
	public string text = "Checkpoint";

	void Awake(){
		t = transform;
		ship = GameObject.Find("Ship").GetComponent<ShipThrust>();
		cam_t = Camera.main.transform;
	}

	void Start () {
		StartCoroutine(WatchForPassing());
	}

	IEnumerator WatchForPassing(){
		while (cam_t.position.x < t.position.x){
			yield return null;
		}
		//Ensure the previous checkpoint is before me!
		GameObject checkpoint = GameObject.Find(ShipThrust.gamestates.checkpoint_name);
		if (checkpoint == null ||
		    GameObject.Find(ShipThrust.gamestates.checkpoint_name).transform.position.x <= t.position.x){
			//Figure out what still gets saved to the différence between
			//previously saved stuff and current status
			GameState saved_checkpoint_for_stats = ShipThrust.gamestates.getCheckpointByName(name);
			string stats = string.Empty;
			if (saved_checkpoint_for_stats != null){
				// Counts the session score from achievements as well as the stored score; e.g.
				// 1200 stored plus 300 session against a saved 1000 gives +500.
				int score_delta = Mathf.RoundToInt(ShipThrust.gamestate.score+ShipThrust.achievements.GetSessionScore()-saved_checkpoint_for_stats.score);
				int nanodust_delta = Mathf.RoundToInt(ShipThrust.gamestate.nanodust-saved_checkpoint_for_stats.nanodust);
				// Health difference in percentage points, rounded: 0.75 now against 0.5 saved
				// gives 25.
				float health_delta = Mathf.RoundToInt(100*(ShipThrust.gamestate.GetHealth() - saved_checkpoint_for_stats.GetHealth()));
				
				stats += "\n";
				stats += "\nVS Previous Checkpoint Best";
				stats += "\n";
				// Positive values get an explicit plus sign; negative values already carry a
				// minus.
				stats += "\nScore                : " + (score_delta>0?"+"+score_delta:""+score_delta);
				stats += "\nNanodust             : " + (nanodust_delta>0?"+"+nanodust_delta:""+nanodust_delta);
				stats += "\nHealth               : " + (health_delta>0?"+"+health_delta:""+health_delta) + "%";
				if (score_delta != 0 || nanodust_delta != 0)
					stats += "\n";
				if (score_delta > 0){
					stats += "\nMultiversal score future merge...";
				} else if (score_delta < 0){
					stats += "\nMultiversal score pastward merge...";
					// A worse score is raised back to the saved one, and the session score is
					// cleared so it is not added on top again.
					ShipThrust.gamestate.score = saved_checkpoint_for_stats.score;
					ShipThrust.achievements.ResetSessionScore();
				}
				if (nanodust_delta > 0){
					stats += "\nMultiversal nano dust future merge...";
				} else if (nanodust_delta < 0){
					stats += "\nMultiversal nano dust pastward merge...";
					// A worse nanodust total is raised back to the saved one; nanodust has no
					// separate session value to clear.
					ShipThrust.gamestate.nanodust = saved_checkpoint_for_stats.nanodust;
				}
				if (score_delta != 0 || nanodust_delta != 0)
					stats += "\nRealities coalesced.";

			}
			
			// Saving happens after the merges above, so the saved state holds the merged values.
			ShipThrust.gamestates.level_name = Application.loadedLevelName;
			ShipThrust.gamestates.checkpoint_name = name;
			ShipThrust.gamestate.description = text;
			ShipThrust.gamestates.Save(ship, false);

			//Hide the saved stats if we adjusted our loadout.  Then wait.
			bool show_stats = !ship.adjust_loadout;
			//Special first checkpoint that shows up with Help text
			//Doesn't put out the stats... we're at the beginning of the level!
			if (name == "Checkpoint") show_stats = false;
			// The notification waits until loadout adjustment is finished.
			while (ship.adjust_loadout){
				yield return null;
			}
			if (show_stats) text+=stats;
			ship.Notify("Checkpoint: "+text);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position, new Vector3(0.16f, 0.16f, 0.15f));
	}
}
