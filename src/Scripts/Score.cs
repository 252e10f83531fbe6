/*
 * Shows the game score plus the session achievement score on a TextBubble on the same object.
 * Start launches a coroutine that polls the scores and then waits six end-of-frame yields before
 * polling again.
 */
using UnityEngine;
using System.Collections;

public class Score : MonoBehaviour {

	TextBubble text;
	int last_score = 0;

	// Use this for initialization
	void Start () {
		text = gameObject.GetComponent<TextBubble> ();
		StartCoroutine (ScoreUpdater ());
	}
	

	IEnumerator ScoreUpdater()
	{
		while(true)
		{
			int new_score = ShipThrust.gamestate.score + ShipThrust.achievements.GetSessionScore ();



			// The text refreshes when the score has changed and is positive, or on every pass once
			// a boss start time is set, so the timers keep counting while the score stays the
			// same.
			if((new_score != last_score && new_score > 0 || (ShipThrust.boss_start_real_time != 0f))
				  )
			{
				if(ShipThrust.boss_start_real_time == 0f)
				{
						
						text.SetText(new_score.ToString());
				}
				else
				{
						// The boss format is game seconds, then real seconds, then score, for
						// example "12 secs / 15 secs / 340".
						text.SetText(""+Mathf.RoundToInt(Time.time-ShipThrust.boss_start_elapsed_time)
						             +" secs / "
						             +Mathf.RoundToInt(Time.realtimeSinceStartup-ShipThrust.boss_start_real_time)
						             +" secs / "
						             +new_score.ToString());
				}
					
					last_score = new_score;

				
				
			}
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
		}


	}
}
