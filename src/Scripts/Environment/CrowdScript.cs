/*
 * Crowd member that shows one of four random looks and pops up cheering text over its head. After
 * ThrownInAir it floats without gravity, flips between two frames and uses distress sayings. Once
 * CannotBreathe is called, and die is set, it stops and shows a dead frame. Frames are relative to
 * sheet_offset: +0 standing, +1 thrown, +2 dead.
 */
using UnityEngine;
using System.Collections;

public class CrowdScript : MonoBehaviour {

	protected VectorTextLabel textLabel;
	protected tk2dSprite sprite;
	protected bool in_air = false;
	protected int sheet_offset;
	public bool die = true;
	public string job_title = "none";
	protected bool alive = true;
	string[] randomSayings = new string[]{
		"Yeah!",
		"Yes",
		"Whoo!",
		"Alright!",
		"+1",
		"You know it!",
		"Tell it Admiral!",
		"I worked on that",
		"Is there cake?",
		"Cake!"
	};
	string[] randomDieSayings = new string[]{
		"*GURKH*",
		"*NGUKH*",
		"...",
		"*GTCHEF*"
	};

	// Use this for initialization
	public virtual void Awake () {
		// Integer Random.Range excludes the upper bound, so one of cases 0 to 3 always sets
		// sheet_offset.
		int rand = UnityEngine.Random.Range(0,4);
		switch(rand){case 0:
		sheet_offset=0;
		break;case 1:
		sheet_offset=3;
		break;case 2:
		sheet_offset=11;
		break;case 3:
		sheet_offset=14;
		break;}
		sprite = GetComponent<tk2dSprite>();
		textLabel = new VectorTextLabel(Camera.main.WorldToScreenPoint(transform.position + new Vector3(0, 0.1f, 0)), Color.white, VectorTextLabel.FontSize.Small, "", VectorTextLabel.HorizAlign.Center, VectorTextLabel.VertAlign.Bottom, 2);
	}

	public virtual void Start () {
		sprite.SetSprite("intro_people/"+sheet_offset);
		StartCoroutine(Cheering());
	}

	public void CannotBreathe(){
		alive = false;
	}

	/// <summary>
	/// Gravity is switched off so the push keeps carrying the body. The direction is normalised, so
	/// its strength is amount times 1 to 2, e.g. 25 to 50 by default.
	/// </summary>
	public void ThrownInAir(float amount = 25){
		in_air = true;
		sprite.SetSprite("intro_people/"+(sheet_offset+1));
		rigidbody2D.gravityScale = 0;
		Vector2 force_vec = new Vector2(Random.Range(-1f, 1f), 1f);
		force_vec.Normalize();
		force_vec*=(amount*Random.Range(1f, 2f));
		rigidbody2D.AddForce(force_vec);

		StartCoroutine(ThrashAbout());
	}

	IEnumerator ThrashAbout(){
		// With die false this loops forever, even after CannotBreathe.
		while (alive || !die){
			sprite.SetSprite("intro_people/"+(sheet_offset+1));
			yield return new WaitForSeconds(Random.Range(0.1f, 0.25f));
			sprite.SetSprite("intro_people/"+(sheet_offset));
			yield return new WaitForSeconds(Random.Range(0.1f, 0.25f));
		}
		// The float overload gives a random pause of 0 to 3 seconds before the dead frame.
		yield return new WaitForSeconds(Random.Range(0, 3f));
		sprite.SetSprite("intro_people/"+(sheet_offset+2));
	}

	IEnumerator Cheering(){
		float wait_for = 0;
		while (alive){
			if (!in_air){
				wait_for = Random.Range(10f, 30f);
			} else {
				wait_for = Random.Range(3f, 5f);
			}
			bool old_in_air = in_air;
			// Waits in whole seconds and stops early when the thrown state changes, so a newly
			// thrown person reacts within a second; e.g. wait_for 12.4 runs 13 one-second waits.
			for (int t = 0; t < wait_for; t++){
				//Do this to half the CPU cycles!
				yield return new WaitForSeconds(1f);
				if (old_in_air != in_air)
					break;
			}

			// Placed again each time because the person may have moved since the label was
			// created.
			textLabel.position = Camera.main.WorldToScreenPoint(transform.position + new Vector3(0, 0.1f, 0));
			if (!in_air){
				textLabel.text = randomSayings[Random.Range(0, randomSayings.Length)];
			} else {
				textLabel.text = randomDieSayings[Random.Range(0, randomDieSayings.Length)];
			}
			yield return new WaitForSeconds(1);
			textLabel.text = string.Empty;
		}
	}
}
