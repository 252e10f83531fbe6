/*
 * Runs the intro cutscene as one coroutine chain. It fades in, plays announcer speeches paged by a
 * NEXT button, then stages a disaster of booms, flying props, alarms and falling life signs. Last,
 * the player picks a pilot and control passes to the planet screen. Booms and LifeSignsDwindle run
 * beside the chain and stop on the shared exit_intro flag. continue_clicked and selectedPilot
 * carry clicks back into the waiting coroutines.
 */
using UnityEngine;
using System.Collections;

public class IntroController : MonoBehaviour {

	public AudioClip alarmSound;
	public AudioClip music;
	public GameObject planet_in_window;

	/// <summary>
	/// An empty string marks the end of a page. At that point AnnouncerSpeech waits for the
	/// announcer to finish and for NEXT, then hides the bubble.
	/// </summary>
	string[] speech1 = { "This secret orbital facility is now fully  ",
		"operational and capable of producing 1,000 ",
		"Tenacious Class Fighters per day.          ",
		"                                           ",
		"Let's see what all our hard work is about. ",
		"" };
	string[] speech2 = { "This is the last pre-production test unit. ",
		"                                           ",
		"It's got the bare essentials and minimum   ",
		"loadout. Heck, we didn't even bother with  ",
		"a paint job.                               ",
		"",
		"But as basic as this one is, it's got it  ",
		"where it counts...                         ",
		"                                           ",
		"Trinity AI semi-autonomous subsystems.     ",
		"Scavenging nanotech repair.                ",
		"Super-charged Vinh gravity cores.          ",
		"Erwin shielding.                           ",
		"Probabilistic tactical display.            ",
		"Pilot fast switch chemi-neural interface.  ",
		"Basic pilot medi-care.                     ",
		"",
		"We've made cans of whoop ass in the past,  ",
		"but it was never enough. Even humanity's   ",
		"most fearsome machines of war have not     ",
		"halted this alien horde.                   ",
		"",
		"We needed something that could take a      ",
		"beating then get up and beg for more.      ",
		"Something that could out gun, out run, out ",
		"hide and even out think the horrors that   ",
		"lurk.                                      ",
		"",
		"We made her as tenacious as ourselves. We  ",
		"just need her as numerous, hence this      ",
		"facility and all our hard work.            ",
		"",
		"I don't have to remind you that humanity is",
		"scattered, humiliated, broken, and on the  ",
		"brink of extinction.                       ",
		"                                           ",
		"That is today.                             ",
		"                                           ",
		"Tomorrow, we put boot to neck for a change!",
		"",
		"I'll open her up in case anyone wants to   ",
		"sit in the cockpit for vidsnaps.           ",
		"                                           ",
		"Now let's eat some cake!                   ",
		"",
	};
	
	/// <summary>
	/// SystemsSoundAlarm shows these one per second, or one per click.
	/// </summary>
	string[] systems = { "SHIELD FAILURE      ",
		"GRAVITY FAILURE     ",
		"ATMOSPHERE FAILURE  ",
		"ENGINE FAILURE      " };
	
	private GameObject room;
	private GameObject tractor;
	
	private IntroShip ship;
	private AnnouncerScript announcer;
	private CrowdScript[] crowd;
	private SpeakerScript speaker;
	public PlanetController planet_controller;
	/// <summary>
	/// The NEXT callback sets this and WaitForContinue clears it first, so only a click made after
	/// the buttons appear ends the wait.
	/// </summary>
	private bool continue_clicked = false;
	
	private MTSButton continueButton;
	private MTSButton skipButton;
	
	/// <summary>
	/// Stays null until a pilot's click runs PilotSelected. SelectPilot and LifeSignsDwindle both
	/// poll it.
	/// </summary>
	private SelectablePilot selectedPilot = null;
	
	public AudioClip tractorBeam;
	
	/// <summary>
	/// Set once the finale starts. It ends the Booms loop and the life-sign countdown, and
	/// suppresses the final zero reading.
	/// </summary>
	private bool exit_intro = false;
	public AudioClip[] booms;
	
	void Awake() {
		this.transform.parent = null;
		speaker = GameObject.Find("SpeakerLeft").GetComponent<SpeakerScript>();
		room = GameObject.Find("Room");
		ship = GameObject.Find("IntroShip").GetComponent<IntroShip>();
		tractor = GameObject.Find("Tractor");
		announcer = GameObject.Find("Announcer").GetComponent<AnnouncerScript>();
		
		crowd = GetComponentsInChildren<CrowdScript>();
	}

	void Start() {
		StartCoroutine( IntroScript() );
	}
	
	IEnumerator IntroScript() {
		// Both buttons are created up front and hidden at once, and only WaitForContinue shows
		// them. NEXT hides both again, while SKIP clears every button and loads the tutorial
		// scene.
		continueButton = MTSButton.CreateMenuButton(Camera.main.ViewportToScreenPoint(new Vector2(0.9f,0.15f)), "NEXT", delegate(MTSButton button) {
			continue_clicked = true;
			continueButton.Hide();
			skipButton.Hide();
		});
		continueButton.Hide();
		
		
		skipButton = MTSButton.CreateMenuButton(Camera.main.ViewportToScreenPoint(new Vector2(0.9f,0.85f)), "SKIP\nINTRO", delegate(MTSButton button) {
			MTSButton.Manager.RemoveAllButtons();
			Application.LoadLevel("tutorial");
		});
		skipButton.Hide();
		
		Hashtable ht = new Hashtable();
		ht.Add("amount", new Vector3(0,0,1));
		ht.Add("easetype", iTween.EaseType.linear);
		ht.Add("time", 1000.0f);
		
		// Turns the planet in the window about z, linearly over 1000 seconds.
		iTween.RotateBy(planet_in_window, ht);
		
		iTween.CameraFadeAdd(iTween.CameraTexture( Color.black ));
		// Starts fully black and fades in over two seconds, matching the wait below.
		iTween.CameraFadeFrom(1,2);
		
		yield return new WaitForSeconds(2);
		
		yield return StartCoroutine( AnnouncerSpeech() );
		
		// Booms is not yielded, so the shaking keeps running beside the rest of the chain until
		// exit_intro is set.
		StartCoroutine( Booms() );
		AllThrownInAir();

		yield return WaitForSecondsOrMouseClick(0.25f);
		announcer.HideBubble();
		
		SlamBulkheadDoorsShut();
		
		yield return StartCoroutine( SystemsSoundAlarm() );
		
		CrowdCannotBreathe();
		StartCoroutine( LifeSignsDwindle() );
		
		yield return StartCoroutine( SelectPilot() );
		
		// Twenty massive explosions, one per frame, within ±1.6 by ±1.2 units of this object at z
		// -1.
		for( int i = 0; i < 20; i++ ) {
			Vector3 random = new Vector3(Random.Range(-1.6f,1.6f),Random.Range(-1.2f,1.2f),-1);
			
			ExplosionFactory.GetExplosion( ExplosionFactory.ExplosionType.MASSIVE, this.transform.position + random, this.transform.rotation);
			yield return null;
		}
		// Stops the looping alarm started by SlamBulkheadDoorsShut.
		AudioSource asource = GetComponent<AudioSource>();
		asource.Stop();
		
		exit_intro = true;
		
		
		iTween.CameraFadeTo(0,0);
		// planet_controller must be assigned and have a parent. Deactivating this object last also
		// stops its remaining coroutines.
		planet_controller.gameObject.transform.parent.gameObject.SetActive(true);
		this.gameObject.SetActive(false);
	}
	void PilotSelected(SelectablePilot sp) {
		selectedPilot = sp;
	}
	IEnumerator SelectPilot() {
		ship.Say("GHOST BUDDY >> CRITICAL SITUATION HEURISTIC TRIGGERED                 ");
		yield return WaitForSecondsOrMouseClick(2f);

		ship.Say("GHOST BUDDY >> LAST RESORT FULL AUTONOMY ACTIVATED                    ");
		yield return WaitForSecondsOrMouseClick(2f);

		ship.Say("GHOST BUDDY >> PRIORITY ONE - ACQUIRE PILOT                           ");
		yield return WaitForSecondsOrMouseClick(2f);
		
		foreach( SelectablePilot sp in GetComponentsInChildren<SelectablePilot>() ) {
			sp.MakeSelectable(PilotSelected);
		}
		
		// Real time keeps the five-second reminder repeating even if the time scale changes.
		float lastNudge = Time.realtimeSinceStartup;
		while( selectedPilot == null ) {
			if( Time.realtimeSinceStartup - lastNudge > 5f ) {
				ship.Say("GHOST BUDDY >> PRIORITY ONE - ACQUIRE PILOT                           ");
				lastNudge = Time.realtimeSinceStartup;
			}
			yield return null;
		}
		
		foreach( SelectablePilot sp in GetComponentsInChildren<SelectablePilot>() ) {
			sp.HideButton();
		}
		
		ship.Say("GHOST BUDDY >> PILOT UNSUITABLE - MISMATCH SERVICE RECORD '" + selectedPilot.job_title + "'");
		yield return WaitForSecondsOrMouseClick(1f);
		
		ship.Say("GHOST BUDDY >> PILOT UNSUITABLE - SEVERE INJURIES                     ");
		yield return WaitForSecondsOrMouseClick(1f);
		
		ship.Say("GHOST BUDDY >> PILOT SUITABILITY 24%                                  ");
		yield return WaitForSecondsOrMouseClick(1f);
		
		ship.Say("GHOST BUDDY >> TRACTORING INTERIM PILOT                               ");
		yield return WaitForSecondsOrMouseClick(2f);
		
		// Kinematic bodies ignore forces, so physics no longer moves the ship or the pilot while
		// iTween drags the pilot toward the cockpit.
		ship.rigidbody2D.isKinematic = true;
		selectedPilot.rigidbody2D.isKinematic = true;
		
		AudioSource.PlayClipAtPoint(tractorBeam,transform.position,1f);
		iTween.MoveTo(selectedPilot.gameObject, ship.transform.position + new Vector3(-0.05f,0.1f,0), 10);
		
		// The 10-second move is cut off after 5 seconds. Deactivating the pilot is the signal
		// LifeSignsDwindle waits for.
		yield return new WaitForSeconds(5);
		
		selectedPilot.gameObject.SetActive(false);
		
		ship.CloseCockpit();
		
		ship.Say("GHOST BUDDY >> SEDATING UNTRAINED PILOT                               ");
		yield return WaitForSecondsOrMouseClick(1f);
		
		ship.Say("GHOST BUDDY >> MASKING PILOT LIFE SIGNS                               ");
		yield return WaitForSecondsOrMouseClick(2f);

		ship.HideBubble();
	}
	
	IEnumerator SystemsSoundAlarm() {
		foreach( string s in systems ) {
			speaker.Say(s);
			yield return WaitForSecondsOrMouseClick(1f);
		}
		yield return WaitForSecondsOrMouseClick(1f);
		speaker.HideBubble();
	}
	
	void DeformStructure() {
		// Each named chunk is looked up in all three layers. All three copies shift by the same
		// random amount, at most 0.005 either way, so the layers stay aligned while the hull seems
		// to buckle.
		string[] background_chunks = new string[] { "Chunk 0 0", "Chunk 0 1", "Chunk 0 2", "Chunk 0 3", "Chunk 0 4" };
		
		GameObject tilemap = GameObject.Find("TileMap Render Data");
		GameObject background = tilemap.transform.FindChild("Background").gameObject;
		GameObject farbackground = tilemap.transform.FindChild("FarBackground").gameObject;
		GameObject foreground = tilemap.transform.FindChild("Foreground").gameObject;
		
		foreach( string chunk in background_chunks ) {
			Transform[] chunks = new Transform[] { background.transform.FindChild(chunk),
				farbackground.transform.FindChild(chunk),
				foreground.transform.FindChild(chunk) };
			
			float amount = Random.Range(-0.005f,0.005f);
			foreach( Transform chk in chunks ) {
				chk.position = chk.position + new Vector3(0,amount,0);
			}
		}
		
	}
	
	/// <summary>
	/// Plays one loud boom with a music change and slight darkening. Then, until exit_intro, it
	/// repeats a cycle every 0 to 0.2 seconds: a quieter boom, a shake of that length on both
	/// cameras and a random fade. Random.Range(0,5) is 0 for one value in five, so about one cycle
	/// in five also deforms the hull. booms must hold at least one clip.
	/// </summary>
	IEnumerator Booms() {
		DeformStructure();
		AudioSource.PlayClipAtPoint(booms[Random.Range(0,booms.Length)],transform.position,1);
		
		
		MTSSoundManager.instance.ExplosionMassive();
		MTSSoundManager.instance.Music(MTSSoundManager.AvailableMusic.BossFight10);
		iTween.CameraFadeTo(0.1f,0);
		yield return new WaitForSeconds(2f);

		Transform anchor = GameObject.Find("Anchor").transform;
		while( !exit_intro ) {
			float secs = Random.Range(0f,0.2f);
			float size = Random.Range(0.005f,0.01f);
			AudioSource.PlayClipAtPoint(booms[Random.Range(0,booms.Length)],transform.position,0.5f);

			if( Random.Range(0,5) == 0 ) {
				DeformStructure();
			}
			
			iTween.ShakePosition(Camera.main.gameObject, new Vector3(size,size,0),secs);
			iTween.ShakePosition(GameObject.Find("VectorCam").gameObject, new Vector3(size,size,0),secs);
			
			iTween.CameraFadeTo(Random.Range(0f,0.3f),secs);
			
			yield return new WaitForSeconds(secs);
		}
	}
	
	/// <summary>
	/// The first loop lets the frame of an earlier click pass, since GetMouseButtonDown stays true
	/// for that whole frame; without it, one click would end several chained waits. The second loop
	/// then ends on a fresh click, or when scaled game time reaches the deadline.
	/// </summary>
	public static IEnumerator _WaitForSecondsOrMouseClick( float secs ) {
		float timer = Time.time + secs;
		while ( Input.GetMouseButtonDown(0) ) {
			if( Time.time >= timer )
				yield break;
			yield return null;
		}
		while ( !Input.GetMouseButtonDown(0) ) {
			if( Time.time >= timer )
				yield break;
			yield return null;
		}
	}

	/// <summary>
	/// Returns the started Coroutine so callers can yield it and resume when it ends.
	/// </summary>
	Coroutine WaitForSecondsOrMouseClick(float secs) {
		return StartCoroutine( _WaitForSecondsOrMouseClick(secs) );
	}
	
	/// <summary>
	/// Says each line, then pauses a quarter second or until a click. At a page break it waits for
	/// the announcer to finish and then for NEXT. The ship slides in between the two speeches, and
	/// the cockpit opens after the last page.
	/// </summary>
	IEnumerator AnnouncerSpeech() {
		foreach( string s in speech1 ) {
			announcer.Say(s);
			yield return WaitForSecondsOrMouseClick(0.25f);
			if( s == "" ) {
				while( !announcer.finishedSpeaking() )
					yield return null;

				yield return WaitForSecondsOrMouseClick(0.25f);
				
				yield return StartCoroutine( WaitForContinue() );
				
				announcer.HideBubble();
			}
		}
		
		BringOnTheShip();
		
		yield return WaitForSecondsOrMouseClick(1f);

		foreach( string s in speech2 ) {
			announcer.Say(s);
			yield return WaitForSecondsOrMouseClick(0.25f);
			if( s == "" ) {
				while( !announcer.finishedSpeaking() )
					yield return null;
				yield return WaitForSecondsOrMouseClick(0.25f);
				
				yield return StartCoroutine( WaitForContinue() );
				
				announcer.HideBubble();
			}
		}
		ship.OpenCockpit();
		yield return WaitForSecondsOrMouseClick(4f);
	}
	
	void BringOnTheShip() {
		iTween.MoveBy(ship.gameObject, new Vector3(1.4f,0,0),5f );
		iTween.MoveBy(tractor, new Vector3(1.4f,0,0),5f );
	}
	
	void AllThrownInAir() {
		ThrownInAir(tractor.rigidbody2D,10);
		ThrownInAir(ship.rigidbody2D,10);
		CrowdThrownInAir();
		
		ThrownInAir(GameObject.Find("Cake").rigidbody2D,1);
		ThrownInAir(GameObject.Find("Table").rigidbody2D,10);
	}
	
	void CrowdThrownInAir() {
		foreach( CrowdScript cs in crowd ) {
			cs.ThrownInAir(25);
		}
	}
	void CrowdCannotBreathe() {
		foreach( CrowdScript cs in crowd ) {
			cs.CannotBreathe();
		}
	}
	
	/// <summary>
	/// Switches off gravity so the body drifts, then gives one push within 45 degrees of straight
	/// up. The push is scaled by amount and a random ±10%, e.g. amount 10 with x 1 gives about
	/// (7.07, 7.07).
	/// </summary>
	void ThrownInAir(Rigidbody2D rb,float amount) {
		rb.gravityScale = 0;
		
		Vector2 force = new Vector2(Random.Range(-1f,1f),1f);
		force.Normalize();
		force = force * amount * Random.Range(0.9f,1.1f);
		rb.AddForce(force);
	}
	
	void SlamBulkheadDoorsShut() {
		AudioSource asource = GetComponent<AudioSource>();
		asource.clip = alarmSound;
		// The alarm loops until IntroScript stops it. Zero doppler and a 5000-unit minimum
		// distance keep its volume from changing as the listener moves.
		asource.loop = true;
		asource.volume = 0.6f;
		asource.dopplerLevel = 0;
		asource.pan = 0;
		asource.rolloffMode = AudioRolloffMode.Linear;
		asource.maxDistance = 5000;
		asource.minDistance = 5000;
		asource.Play();

		GameObject bulkheads = GameObject.Find("Bulkheads");
		iTween.MoveBy(bulkheads, new Vector3(0,-0.5f,0), 0.5f);
	}
	
	/// <summary>
	/// Lowers the count from 800 by 50 to 149 every 1 to 3 seconds, floored at 3, e.g. 800, 700,
	/// 610. It then waits until a pilot is chosen and tractored away, and after 7 more seconds
	/// marks the pilots that are still active as dying.
	/// </summary>
	IEnumerator LifeSignsDwindle() {
		int life_signs = 800;
		
		while( life_signs > 3 && !exit_intro ) {
			life_signs -= Random.Range(50,150);
			if( life_signs < 3 ) {
				life_signs = 3;
			}
			speaker.Say("SHIP LIFE SIGNS: " + life_signs + " / 800");
			yield return new WaitForSeconds( Random.Range(1f,3f) );
		}
		
		while( selectedPilot == null || selectedPilot.gameObject.activeSelf ) {
			yield return null;
		}
		
		yield return new WaitForSeconds(7);
		
		foreach( SelectablePilot sp in GetComponentsInChildren<SelectablePilot>() ) {
			sp.die = true;
		}
		
		yield return new WaitForSeconds(4);
		
		if(!exit_intro) {
			speaker.Say("SHIP LIFE SIGNS: 0 / 800" );
		}
	}
	
	void OnGUI() {
		MTSButton.Manager.handleOnGUI();
		
		// Pressing Escape at any point in the intro clears all buttons and returns to the title
		// screen.
		if( Event.current.keyCode == KeyCode.Escape ) {
			MTSButton.Manager.RemoveAllButtons();
			Application.LoadLevel("titlescreen");
			return;
		}
		
	}
	
	public IEnumerator WaitForContinue() {
		continue_clicked = false;
		continueButton.Show();
		skipButton.Show();
		while( !continue_clicked ) {
			yield return null;
		}
		
	}
}
