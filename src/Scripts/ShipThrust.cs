/*
 * Runs the player's ship as a turn-based state machine. Awake loads the shared saved game state
 * and gathers the inventory, dashboard and weapon components. Start places the ship at the saved
 * checkpoint and launches the setup, tutorial and achievement-label coroutines. Play alternates
 * between Paused and Moving: in Paused, time is stopped and the player drags a PathPlotter curve
 * or uses the menus; in Moving, FixedUpdate carries the ship along that curve and pauses again at
 * its end. Collisions and ApplyDamage only add to a per-frame damage total, which LateUpdate
 * applies through the dashboard and which may trigger a pause or death. Gun and shield power live
 * in the static GameState, are clamped to 0..1, and death runs an explosion coroutine that reloads
 * the level at the saved checkpoint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ System.Serializable ]
public class ShipThrust : MonoBehaviour
{
	#region Vars
	/// <summary>
	/// Cached in Awake. go also receives the TextBubble components added for the tutorial and for
	/// notifications.
	/// </summary>
	private Transform t;
	private GameObject go;
	/// <summary>
	/// Current phase of the turn cycle. FixedUpdate and OnGUI dispatch on it, and only the tr_
	/// methods change it, each checking which state it is entered from.
	/// </summary>
	private ShipState shipState;
	public Camera cam;
	/// <summary>
	/// Either Nothing or Menu. While it is Menu, the path handles ignore drags and double clicks,
	/// and a second qualifying click closes the hex menu.
	/// </summary>
	private UIState uiState;
	
	private bool midPointTweaked;
	/// <summary>
	/// Distance travelled along the plotted path in the current move, in the path's own length
	/// units. It grows by moveSpeed per second of scaled time and is reset to zero on each pause
	/// and each move.
	/// </summary>
	private float moveProgressPixels;
	/// <summary>
	/// Scaled time spent moving since the last pause. tr_Pause adds it to achievements.flying_time
	/// and clears it.
	/// </summary>
	private float secondsMoving;

	/// <summary>
	/// Holds constantMoveSpeed while a boss fight has it at zero, so BossUnpauseMovement can
	/// restore it.
	/// </summary>
	private float oldConstantMoveSpeed;

	private tk2dSpriteAnimator anim;
	
	public Color	lineColour;
	public Color	lineColourSelected;
	public Material	lineMaterial;
	public Material	lineMaterialMenu;
	public float	endPointSize = 60;
	public float	midPointSize = 45;
	public float	minMoveDistance = 60;
	/// <summary>
	/// Path length units covered per second while Moving. Dividing the path length by it also gives
	/// the move duration sent to on-screen objects' DrawTacticalPath.
	/// </summary>
	public float	moveSpeed = 1f;
	/// <summary>
	/// Scaled by the path length in clampDeltaToBounds to push the allowed left edge of a drag to
	/// the right. Update_State_Dying also drains it as a countdown to tr_Dead, and boss fights set
	/// it to zero.
	/// </summary>
	public float	constantMoveSpeed = 0.3f;
	public float	lineWidth = 12;
	public float	textSizeMenu = 10;
	public Texture2D endCap;

	/// <summary>
	/// Set while a weapon owns the mouse. OnGUI_State_Paused then ignores all input.
	/// </summary>
	private bool	weaponHasUI;
	/// <summary>
	/// Default weapon. It is reselected at setup, after WeaponOver, and whenever ChangeWeapon gets
	/// null outside Dying or Dead. DrawMenu leaves it out of the hex menu.
	/// </summary>
	private Weapon_NormalShot weaponNormalShot;
	[System.NonSerialized]
	private	List<IShipWeapon> weapons = new List<IShipWeapon>();
	
	private HexMenuLayout hexmenu;

	/// <summary>
	/// Created on the first pause by DrawMoveReticule. Code that can run before then, such as the
	/// tutorial coroutine, checks it for null.
	/// </summary>
	private PathPlotter pathDraw;
	/// <summary>
	/// Static so other scripts can reach the loaded save. Awake refills these from GameStates.Load
	/// each time a ship wakes, including after every level reload.
	/// </summary>
	public static Achievements achievements;
	public static GameState gamestate;
	public static GameStates gamestates;
	public RepairLogic repairLogic;
	public ShipInventory inventory;
	private DashboardScript dashboard;
	public MTSTheme theme;

	// this is used to stop repeated collisions between hitting the player and the function waiting for the damage to be flashed up at once to *pause*
	private float last_damage_pause_time = 0;

	/// <summary>
	/// Converts collision relative speed into damage. For example, a hit at 40 units per second
	/// gives 40 × 0.005 = 0.2.
	/// </summary>
	public float impactDamageMultiplier = 0.005f;

	/// <summary>
	/// Viewport rectangle starting at x 0.1 with width 0.9, so it spans x 0.1 to 1.0 over the full
	/// height. If the ship is outside it when a pause starts, such as at viewport x 0.05, the pause
	/// becomes a death.
	/// </summary>
	private Rect die_off_screen_bounds = new Rect(0.1f, 0.0f, 0.9f, 1.0f);

	/// <summary>
	/// Shared by the Continue and Load Checkpoint buttons and created on the first hover.
	/// </summary>
	private VectorTextLabel tooltip;
	/// <summary>
	/// Frame on which the tooltip was last shown. A mouse-out arriving on that same frame from the
	/// button just left does not hide the new text.
	/// </summary>
	private int shown_on_frame;
	/// <summary>
	/// 0 for level, 1 for up, 2 for down. This lets the up and down clips keep playing instead of
	/// restarting every physics step.
	/// </summary>
	private int shipAnimDir;
	/// <summary>
	/// World point of the click that opened the weapon menu. It is handed to each weapon when its
	/// variant buttons are built.
	/// </summary>
	public Vector2 menu_click_position;
	private float savedMaxDeltaTime;
	/// <summary>
	/// While true, pausing shows the repair, inventory and checkpoint screens and the weapon menu
	/// stays closed. Continue clears it, and Start clears it on the tutorial level's first
	/// checkpoint.
	/// </summary>
	public bool adjust_loadout = true;
	/// <summary>
	/// Chooses whether setup opens the repair screen first or goes straight to the first pause.
	/// </summary>
	public bool showRepairs = true;

	#endregion

	#region Gun/Shield Power
	/// <summary>
	/// Reads and writes the shared gamestate, and every successful or clamped write refreshes the
	/// dashboard lights. A value outside 0..1 is clamped and stored, and then a
	/// ShieldPowerCappedException is thrown, so the caller sees the overflow only through the
	/// exception.
	/// </summary>
	public float shieldPower
	{
		get
		{
			return gamestate.shield_power;
		}
		set
		{
 			// Warns only when the level crosses from above 0.1 to 0.1 or below, so later writes
 			// that stay low do not repeat the warning.
 			if( dashboard != null
 			    && gamestate.shield_power > 0.1f
 			    && value <= 0.1f )
 			{
 				SayShieldBuddy("LOW BATTERY WARNING!");
 			}

			// For a negative request, the remainder is the requested value itself. For example,
			// setting -0.2 stores 0 and reports -0.2.
			if( value < 0 )
			{
				float pre_value = gamestate.shield_power;
				gamestate.shield_power = 0;
				if( dashboard != null )
					dashboard.UpdateLightLevels();
				throw new ShieldPowerCappedException(this, pre_value, value);
			}
			else if( value > 1)
			{
				// Above 1, the remainder is the excess. For example, setting 1.3 stores 1 and
				// reports 0.3.
				float pre_value = gamestate.shield_power;
				gamestate.shield_power = 1;
				if( dashboard != null )
					dashboard.UpdateLightLevels();
				throw new ShieldPowerCappedException(this, pre_value, value - gamestate.shield_power);
			}
			gamestate.shield_power = value;
			if( dashboard != null )
				dashboard.UpdateLightLevels();
		}
	}
	
	/// <summary>
	/// Same warning, clamping and exception rules as shieldPower, applied to gamestate.gun_power.
	/// </summary>
	public float gunPower
	{
		get
		{
			return gamestate.gun_power;
		}
		set
		{
 			if( dashboard != null
 			    && gamestate.gun_power > 0.1f
 			    && value <= 0.1f )
 			{
 				SayGunBuddy("LOW BATTERY WARNING!");
 			}

			if( value < 0 )
			{
				float pre_value = gamestate.gun_power;
				gamestate.gun_power = 0;
				if( dashboard != null )
					dashboard.UpdateLightLevels();
				throw new GunPowerCappedException(this, pre_value, value);
			}
			else if( value > 1)
			{
				float pre_value = gamestate.gun_power;
				gamestate.gun_power = 1;
				if( dashboard != null )
					dashboard.UpdateLightLevels();
				throw new GunPowerCappedException(this, pre_value, value - gamestate.gun_power);
			}
			gamestate.gun_power = value;
			if( dashboard != null )
				dashboard.UpdateLightLevels();
		}
	}

	/// <summary>
	/// Thrown by the power setters after they have already stored the clamped value. _remainder
	/// holds how far past the limit the request went. revertToPreCappedValue writes the value from
	/// before the attempt back through the same setter, which refreshes the lights again.
	/// </summary>
	public abstract class PowerCappedException : System.Exception
	{
	    public float _remainder;
	    protected float pre_capped_value;
	    protected ShipThrust st;
	    public abstract void revertToPreCappedValue();
	    public PowerCappedException(ShipThrust st, float pre_capped_value, float remainder)
	    {
	        this.pre_capped_value = pre_capped_value;
	        this._remainder = remainder;
	        this.st = st;
	    }
	}

	public class GunPowerCappedException : PowerCappedException
	{
		public GunPowerCappedException(ShipThrust st, float pre_capped_value, float remainder)
			: base(st, pre_capped_value, remainder) { }
		public override void revertToPreCappedValue()
		{
			st.gunPower = pre_capped_value;
		}
	}
	
	public class ShieldPowerCappedException : PowerCappedException
	{
		public ShieldPowerCappedException(ShipThrust st, float pre_capped_value, float remainder)
			: base(st, pre_capped_value, remainder) { }
		public override void revertToPreCappedValue()
		{
			st.shieldPower = pre_capped_value;
		}
	}
	#endregion

	#region Setup/QuitLevel
	/// <summary>
	/// Fills the static gamestate, gamestates and achievements before this component's Start and
	/// coroutines read them.
	/// </summary>
	private void Awake()
	{
		t = transform;
		go = gameObject;
		
		if( GetComponents<PolygonCollider2D>().Length > 1 ) Debug.LogError("TK2D BUG: Too Many Colliders! Set to force none and back!");

		theme = MTSTheme.getTheme();

		gamestates = GameStates.Load();
		gamestate = gamestates.gamestate;
		achievements = gamestates.achievements;

		repairLogic = GetComponent<RepairLogic>();
		inventory = MenuLayout.CreateMenu<ShipInventory>();
		// Locals captured by the hover delegate below, so the fabrication tooltip and its frame
		// stamp are separate from the tooltip and shown_on_frame fields.
		VectorTextLabel fab_tooltip = null; int shown_on_frame = 0;
		// Called on both mouse-over and mouse-out. A hide on the same frame as a show, as when the
		// pointer moves straight from one button to the next, is ignored so the new text stays up.
		inventory.on_over_out = delegate(MTSButton button, bool over) {
			if( fab_tooltip == null )
			    fab_tooltip = new VectorTextLabel((Vector2)cam.WorldToScreenPoint(GameObject.Find("AnchorCenterRight").transform.position), theme.ui_tutorialTextColour, VectorTextLabel.FontSize.Medium, "none", VectorTextLabel.HorizAlign.Right, VectorTextLabel.VertAlign.Top, 2); 
			if( over )
			{
				// The button is cast to FabGeneric and its progress is shown as a rounded
				// percentage. For example, 0.456 becomes 46%.
				FabGeneric g = button as FabGeneric;
				string text = "Help:\n\nCustomise your ships loadout.\n";
				text += "Click to cycle through fabrication types.\n\n";
				text += "Higher priority items are fabricated\n";
				text += "before lower. Same priority items are\n";
				text += "fabricated simultaneously.\n\n";
				text += "\n"+Mathf.RoundToInt(g.GetProgress()*100)+"% fabricated.\n";
				fab_tooltip.Show();
				fab_tooltip.text = text;
				shown_on_frame = Time.frameCount;
			}
			else if( shown_on_frame != Time.frameCount )
			{
				fab_tooltip.Hide();
			}
		};
		// Restored from the saved inventory state, then hidden until a loadout pause shows it.
		inventory.Setup(gamestate.inventory_state);
		inventory.fabricated_observers.Add(delegate(FabGeneric obj) {
			SayRepairBuddy("Fabricated: "+obj.name);
		});
		inventory.Hide();
		
		// Replaces any inspector value with the main camera. Everything below that converts screen
		// positions depends on this.
		cam = Camera.main;
		achievements.SetDisplay(cam.ViewportToScreenPoint(theme.viewportAchievementPosition), VectorTextLabel.HorizAlign.Center, VectorTextLabel.VertAlign.Bottom, Color.white);

		dashboard = GameObject.Find("Dashboard").GetComponent<DashboardScript>();

		anim = GetComponent<tk2dSpriteAnimator>();

		weaponNormalShot = GetComponent<Weapon_NormalShot>();
		// Any component type implementing IShipWeapon is picked up, the normal shot included.
		// Adding a weapon component to the ship is enough for it to join this list.
		foreach( Component c in GetComponents<Component>() )
		{
			if( c is IShipWeapon )
			{
				weapons.Add(c as IShipWeapon);
			}
		}

		hexmenu = MenuLayout.CreateMenu<HexMenuLayout>();
	}
	
	/// <summary>
	/// Falls back to the checkpoint named Checkpoint when none is saved or the save belongs to
	/// another level. For example, entering a new level with a save from the previous one starts at
	/// that level's Checkpoint.
	/// </summary>
	private void Start()
	{
		string cp_name = gamestates.checkpoint_name;
		if( cp_name == null || gamestates.level_name != Application.loadedLevelName )
		{
			cp_name = "Checkpoint";
		}
        GameObject my_cp = GameObject.Find(cp_name);
        if( my_cp != null )
        {
        	Checkpoint cp = my_cp.GetComponent<Checkpoint>();
        	// Moves the ship onto the checkpoint and records its name, so later saves and reloads
        	// use it.
        	t.position = cp.t.position;
			gamestates.checkpoint_name = cp.name;
        }
        else
        {
            Debug.LogError("Unable to load a checkpoint called: "+cp_name);
        }

		// On the tutorial level's first checkpoint, the loadout screen is skipped.
		if( gamestates.level_name == "tutorial" && gamestates.checkpoint_name == "Checkpoint" )
		{
			adjust_loadout = false;
		}

		StartCoroutine(HideAchievementLabelIfNotChangedInAWhile());
		StartCoroutine(tr_Setup());
		StartCoroutine(TutorialBubble());
	}

	/// <summary>
	/// Hides the achievement label once its text has stayed the same for five seconds. Real time is
	/// used because Time.timeScale is zero while paused.
	/// </summary>
	private System.Collections.IEnumerator HideAchievementLabelIfNotChangedInAWhile()
	{
		// start up timing issue
		yield return null; // wait one frame for achievements to start up

		while( true )
		{
			if( achievements.textLabel != null )
			{
				string lastText = achievements.textLabel.text;
				float waitUntil = Time.realtimeSinceStartup + 5;
				while( Time.realtimeSinceStartup < waitUntil )
				{
					yield return null;
				}
				if( achievements.textLabel.text == lastText )
				{
					achievements.textLabel.Hide();
				}
			}
			yield return null;
		}
	}
	#endregion

	#region Update

	private int		clear_on_frame;
	private float	accumulated_frame_damage = 0;

	void LateUpdate()
	{
		// try to stop repeats of collisions with the player damaging them in one frame
		// and ensure all damage is applied just before pause screen
		DealWithAccumulatedFrameDamage();
		// A pause requested by damage is entered here, after all of this frame's damage has been
		// applied, rather than inside the collision callbacks.
		if( pause_at_end_of_frame )
		{
			pause_at_end_of_frame = false;
			tr_Pause();
		}
	}

	/// <summary>
	/// Only Moving, Dying and Dead have per-step work. Setup, Paused and Repair do nothing here.
	/// </summary>
	private void FixedUpdate()
	{
		switch( shipState )
		{
		case ShipState.Setup:
			break;
		case ShipState.Moving:
			Update_State_Moving();
			break;
		case ShipState.Dying:
			Update_State_Dying();
			break;
		case ShipState.Dead:
			Update_State_Dead();
			break;
		case ShipState.Paused:
			break;
		case ShipState.Repair:
			break;
		default:
			Debug.LogError("Update: unknown state: "+shipState);
			break;
		}
	}

	/// <summary>
	/// Global keys are handled before state-specific input. Escape goes to the title screen, R
	/// restarts the level at Checkpoint, C reloads the saved checkpoint, Alt+C jumps to the nearest
	/// checkpoint ahead, and Alt+Shift+F1 fills power, nanodust, repairs and fabrication.
	/// </summary>
	private void OnGUI()
	{
		Event ev = Event.current;
		if( ev.isKey && ev.type == EventType.KeyDown )
		{
			if( ev.keyCode == KeyCode.Escape )
			{
				// Passing false skips the Paused check, so time is restored to normal even if
				// Escape is pressed mid-move or during repair.
				StartTime(false);
				MTSButton.Manager.RemoveAllButtons();
				Application.LoadLevel("titlescreen");
				return;
			}
			else if( ev.keyCode == KeyCode.R )
			{
				SpawnAtCheckpoint(Application.loadedLevelName, "Checkpoint");
				return;
			}
			else if( ev.keyCode == KeyCode.C )
			{
				if( ev.alt )
				{
					Checkpoint[] checkpoints = Object.FindObjectsOfType<Checkpoint>();
					Checkpoint closest = null;
					// Only checkpoints at least 4 units right of the ship count, so the one just
					// passed is skipped. The qualifying checkpoint with the smallest x wins.
					float dist = transform.position.x + 4;
					Debug.Log(dist);
					foreach( Checkpoint c in checkpoints )
					{
						if( c.t.position.x >= dist )
						{
							Debug.Log(c.text+" "+c.t.position.x);
							if( closest == null || closest.t.position.x > c.t.position.x )
							{
								closest = c;
								Debug.Log("Closer: "+c.text);
							}
						}
					}
					if( closest )
					{
						Debug.Log("Closest: "+closest.name);
						SpawnAtCheckpoint(Application.loadedLevelName, closest.name);
					}
				}
				else
				{
					SpawnAtCheckpoint();
					return;
				}
			}
			else if( ev.keyCode == KeyCode.F1 && ev.alt && (ev.modifiers & EventModifiers.Shift) == EventModifiers.Shift)
			{
				// Exactly 1 is inside the allowed range, so neither setter throws here.
				gunPower = 1;
				shieldPower = 1;
				gamestate.nanodust = 100f;
				dashboard.GodModeFullRepair();
				inventory.GodModeFullProgress();
				return;
			}
		}

		switch( shipState )
		{
		case ShipState.Paused:
			OnGUI_State_Paused();
			break;
		}
	}
	#endregion
	
	#region Content and response
	
	/// <summary>
	/// Impact damage scales with relative speed and is capped at 0.5 per contact. It is only queued
	/// here and applied in LateUpdate.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D collision)
	{
		if( shipState == ShipState.Dead )
		{
			// on multiple collisions in one frame ignore further as pause_at_end_of_frame is ignored.
			return;
		}
		// Colliders with this tag cause neither damage nor scrape effects.
		if( collision.collider.CompareTag("IgnoreImpactDamage") )
		{
			return;
		}

		
		if( collision != null && collision.gameObject != null )
		{
			ScrapeFX(collision.transform);
			// For example, a 150 units per second impact gives 0.75, which is capped to 0.5.
			float damageTaken = Mathf.Min(collision.relativeVelocity.magnitude * impactDamageMultiplier, 0.5f);
			ApplyDamage(damageTaken);
		}
	}

	/// <summary>
	/// Keeps the scrape effect going while contact lasts. No damage is dealt here.
	/// </summary>
	void OnCollisionStay2D(Collision2D collision)
	{
		if( shipState == ShipState.Dead ) return;
		ScrapeFX(collision.transform);
	}

	/// <summary>
	/// Public entry point for every damage source. Summing into one total means several hits in a
	/// frame cause a single flash, message and at most one pause.
	/// </summary>
	public void ApplyDamage(float damage)
	{
		accumulated_frame_damage += damage;
		// will be handled in frame update
	}

	/// <summary>
	/// Set by damage or by setup and consumed once in LateUpdate.
	/// </summary>
	private bool pause_at_end_of_frame;
	/// <summary>
	/// Applies the frame's total damage once. It caps the total, sends it to the dashboard, counts
	/// it for achievements and flashes the ship red for two frames. Zero health starts dying;
	/// otherwise, if health really dropped and more than one second has passed since the last such
	/// pause, the ship pauses at the end of the frame.
	/// </summary>
	private void DealWithAccumulatedFrameDamage()
	{
		// Placed before the zero-damage return so the red flash is cleared even on frames with no
		// new damage.
		if( Time.frameCount == clear_on_frame )
			renderer.material.SetColor("_FlashColor", Color.clear);

		if( accumulated_frame_damage == 0 )
		{
			return;
		}

		// For example, hits of 0.5, 0.5 and 0.9 in one frame total 1.9 and are applied as 1.8.
		float dmg = Mathf.Min(accumulated_frame_damage, 1.8f);
		accumulated_frame_damage = 0;
		float health_before_damage = gamestate.GetHealth();
		// The dashboard decides how damage lowers health, so health is read again afterwards
		// rather than computed here.
		dashboard.TakeDamage(dmg);
		achievements.damage += dmg;
		renderer.material.SetColor("_FlashColor", new Color(1f,0f,0f,1.0f));
		clear_on_frame = Time.frameCount+2;
		
		float health = gamestate.GetHealth();
		SayRepairBuddy("OOF! Ship status: "+(100*health)+"%");
		if( health <= 0 )
		{
			health = 0;
			tr_Die();
			// Dying overrides any pause queued earlier in this frame.
			pause_at_end_of_frame = false;
		}
		else if( health_before_damage != gamestate.GetHealth()
		         && (Time.time - last_damage_pause_time) > 1.0f )
		{
			last_damage_pause_time = Time.time;
			SayShieldBuddy("EMERGENCY!");
			MTSSoundManager.instance.ShipDamageAlert();
			pause_at_end_of_frame = true;
		}
	}

	/// <summary>
	/// Reverts to the normal shot. It throws outside Moving or Paused.
	/// </summary>
	public void WeaponOver()
	{
		if( shipState != ShipState.Moving && shipState != ShipState.Paused )
			throw new UnexpectedState(shipState);
		
		Debug.Log("WEAPON OVER, going back to default weapon.");
		ChangeWeapon(weaponNormalShot);
	}
	
	/// <summary>
	/// Allowed only while Paused. While the UI is grabbed, OnGUI_State_Paused leaves all mouse
	/// input to the weapon.
	/// </summary>
	public void WeaponGrabUI()
	{
		if( shipState != ShipState.Paused )
			throw new UnexpectedState(ShipState.Paused, shipState);
		Debug.Log("WEAPON GRABBING UI.");
		weaponHasUI = true;
	}
	
	public void WeaponUngrabUI()
	{
		if( shipState != ShipState.Paused )
			throw new UnexpectedState(ShipState.Paused, shipState);
		Debug.Log("WEAPON UN-GRABBING UI.");
		weaponHasUI = false;
	}
	
	/// <summary>
	/// Starts the move along the plotted path. tr_Move throws unless the ship is Paused.
	/// </summary>
	public void EndTurn()
	{
		tr_Move();
	}

	#endregion
	
	#region Ship State

	public ShipState getShipState()
	{
		return shipState;
	}
	
	private void setState(ShipState to_state)
	{
		shipState = to_state;
	}

	/// <summary>
	/// Culls everything while the Vectrosity camera is set, the dashboard lights are refreshed and
	/// the normal shot is selected. It then restores the culling mask, starts the level music and
	/// enters either the repair screen or the first pause.
	/// </summary>
	private IEnumerator tr_Setup()
	{
		int my_mask = cam.cullingMask;
		cam.cullingMask = 0;
		yield return null;
        Vectrosity.VectorLine.SetCamera();
		dashboard.UpdateLightLevels();
		ChangeWeapon(weaponNormalShot);
		yield return null;
		yield return null;
		cam.cullingMask = my_mask;

		MTSSoundManager.instance.Music(theme.levelMusic);
		// The pause is queued so it runs in LateUpdate, from Setup state, which tr_Pause accepts.
		if( showRepairs ) tr_Repair(); else
		pause_at_end_of_frame = true;
	}

	/// <summary>
	/// Display name for the checkpoint list. Any other level name is shown unchanged.
	/// </summary>
	private string niceLevelName(string level_name)
	{
		if( level_name == "greenlight_1" ) return "Debris Field";
		return level_name;
	}

	private SliderGridMenuLayout gml_load_checkpoint;
	/// <summary>
	/// Builds a new list with one button per saved checkpoint and closes any list already open. The
	/// first save gets the highest row index and the last gets row 0. Clicking a button saves that
	/// level and checkpoint and reloads.
	/// </summary>
	private void DisplayLoadCheckpointMenu(MTSButton show_on_close) 
	{
		if( gml_load_checkpoint != null )
			gml_load_checkpoint.Close();

		gml_load_checkpoint = MenuLayout.CreateMenu<SliderGridMenuLayout>();
		gml_load_checkpoint.SetPosition(Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 1.0f, 0)));
		gml_load_checkpoint.align = GridMenuLayout.Align.TOP;
		Dictionary<IntPoint, MTSButton> buttons = new Dictionary<IntPoint, MTSButton>();
		int i = gamestates.states.Length-1;
		dashboard.powerDragButton.Hide();
		pathDraw.Hide();
		foreach( CheckpointSave state in gamestates.states )
		{
			// Copied into locals on each pass so every button's delegate captures its own level
			// and checkpoint names.
			string cp_name = ""+state.name;
			string level_name = ""+state.level_name;
			buttons.Add(new IntPoint(0, i--), MTSButton.CreateListButton(
				niceLevelName(state.level_name)+" / "
				+ state.state.description
				+ "\n"
				+ "\nScore : "+state.state.score
				+ "\nDust  : "+state.state.nanodust
				+ "\nHealth: "+(int)(state.state.GetHealth()*100),
				delegate(MTSButton button )
				{
					SpawnAtCheckpoint(level_name, cp_name);
				}
			));
		}
		gml_load_checkpoint.SetButtons(buttons);
		gml_load_checkpoint.Show();
	}

	/// <summary>
	/// Reachable only from Setup. It stops time and opens the repair screen in a pixel rectangle
	/// offset 15% from the left and bottom and sized 80% by 60% of the screen. It pauses once
	/// repairs are done.
	/// </summary>
	private void tr_Repair()
	{
		if( shipState != ShipState.Setup ) 
			throw new BadStateChange(shipState, ShipState.Repair);
		StopTime();
		dashboard.powerDragButton.Hide();
		repairLogic.OpenRepairScreen(
			new Rect(Camera.main.pixelWidth * 0.15f, Camera.main.pixelHeight * 0.15f, Camera.main.pixelWidth * 0.80f, Camera.main.pixelHeight * 0.60f),
			new RepairLogic.RepairsComplete(delegate() {
				MTSSoundManager.instance.EndBossMusic();
				tr_Pause();
			})
		);
		SayRepairBuddy("SELECT SYSTEMS TO REPAIR.");
		SayRepairBuddy("PRESS DONE TO PROCEED.");
		MTSSoundManager.instance.BossMusic(MTSSoundManager.AvailableMusic.REPAIR_MUSIC, false);
		setState(ShipState.Repair);
		
	}

	private void tr_Pause()
	{
		// Repeat pauses and pauses after death are ignored, so end of path, damage, setup and
		// repair can each request one without coordinating.
		if( shipState == ShipState.Paused || shipState == ShipState.Dead ) return;
		if( shipState != ShipState.Repair && shipState != ShipState.Setup && shipState != ShipState.Moving )
			throw new BadStateChange(shipState, ShipState.Paused);

		// Checked on every pause. A ship outside die_off_screen_bounds in viewport space dies
		// instead of pausing.
		bool is_dead = !die_off_screen_bounds.Contains(cam.WorldToViewportPoint(t.position));
		if( is_dead )
		{
			tr_Die();
			return;
		}

		dashboard.ShowSpeechBubbles();

		// Flying time is banked per move, and the counters reset so the next move starts from the
		// beginning of the path.
		achievements.flying_time += secondsMoving;
		secondsMoving = 0;
		moveProgressPixels = 0;
		// Creates the path on the first pause and puts both of its ends at the ship's current
		// screen position.
		DrawMoveReticule();
		// Must run before setState, because StopTime accepts only the state the pause starts from
		// and would throw once the state is Paused.
		StopTime();
		dashboard.powerDragButton.Show();
		setState(ShipState.Paused);

		// Loadout mode builds a temporary screen with section titles, the inventory, the repair AI
		// menu and three buttons. Continue tears all of it down and shows the path; Load
		// Checkpoint hides it and opens the checkpoint list.
		if( adjust_loadout )
		{
			pathDraw.Hide();
			MTSSoundManager.instance.BossMusic(MTSSoundManager.AvailableMusic.REPAIR_MUSIC, true);
			VectorTextLabel title_ai = new VectorTextLabel(
					(Vector2)cam.ViewportToScreenPoint(new Vector2(0.10f, 0.977f)),
					theme.ui_normal,
					VectorTextLabel.FontSize.Small,
					"Repair AI",
					VectorTextLabel.HorizAlign.Left, VectorTextLabel.VertAlign.Bottom, 2);

			VectorTextLabel title_fab = new VectorTextLabel(
					(Vector2)cam.ViewportToScreenPoint(new Vector2(0.10f, 0.57f)),
					theme.ui_normal,
					VectorTextLabel.FontSize.Small,
					"Inventory and Fabrication",
					VectorTextLabel.HorizAlign.Left, VectorTextLabel.VertAlign.Bottom, 2);
			MenuLayout repair_ai_menu = dashboard.FabricationMenu();
			inventory.Show();

			MTSButton title_screen_button = MTSButton.CreateStyleButton(cam.ViewportToScreenPoint(new Vector3(0.93f, 0.7f, 0)), "Title\nScreen", MTSButton.Style.ROUND,
				new ClickDelegate(delegate( MTSButton button )
				{
					StartTime(false);
					MTSButton.Manager.RemoveAllButtons();
					Application.LoadLevel("titlescreen");
				})
			);
			title_screen_button.depth = 10;

			// Declared before Continue's delegate so that delegate can destroy it; the button
			// itself is assigned further down.
			MTSButton load_checkpoint_button = null;
			// Follows the same same-frame hide rule as the fabrication tooltip and picks its text
			// from the hovered button's label.
			OnOverOutDelegate btnOverTooltip = delegate(MTSButton button, bool over) {
				if( tooltip == null )
				    tooltip = new VectorTextLabel((Vector2)cam.WorldToScreenPoint(GameObject.Find("AnchorCenterRight").transform.position), theme.ui_tutorialTextColour, VectorTextLabel.FontSize.Medium, "none", VectorTextLabel.HorizAlign.Right, VectorTextLabel.VertAlign.Top, 2); 
				if( over )
				{
					tooltip.Show();
					if( button.text == "Continue" )
						tooltip.text = "Go and shoot things!                     ";
					else
						tooltip.text = "Load previous checkpoints. You can re-run\npast checkpoints, improvement will\nflow into all future checkpoints.";
					shown_on_frame = Time.frameCount;
				}
				else if( shown_on_frame != Time.frameCount )
				{
					tooltip.Hide();
				}
			};

			MTSButton doneButton = MTSButton.CreateStyleButton(cam.ViewportToScreenPoint(new Vector3(0.93f, 0.09f, 0)), "Continue",  MTSButton.Style.ROUND,
				new ClickDelegate(delegate( MTSButton button )
				{
					MTSSoundManager.instance.UIButtonPressed();
					inventory.Hide();
					repair_ai_menu.Destroy();
					title_screen_button.DestroyButton(true);
					button.DestroyButton(true);
					title_ai.DestroyText();
					title_fab.DestroyText();
					if (load_checkpoint_button) load_checkpoint_button.DestroyButton(true);
					MTSSoundManager.instance.EndBossMusic();
					adjust_loadout = false;
					pathDraw.Show();
					// Random.Range with integer bounds excludes the upper one, so any tip index
					// from 0 to Length-1 can be chosen.
					achievements.Say(tips[Random.Range(0, tips.Length)], "TIP:\n\n");
					tooltip.Hide();
				})
			);
			doneButton.depth = 10;
			doneButton.onOverOutDelegate = btnOverTooltip;


			load_checkpoint_button = MTSButton.CreateStyleButton(cam.ViewportToScreenPoint(new Vector3(0.93f, 0.9f, 0)), "   Load\nCheckpoint", MTSButton.Style.ROUND,
				new ClickDelegate(delegate( MTSButton button )
				{
					// Leaves the loadout screen for the checkpoint list; each button in that list
					// reloads a level.
					inventory.Hide();
					repair_ai_menu.Hide();
					button.Hide();
					title_screen_button.Hide();
					doneButton.Hide();
					title_ai.DestroyText();
					title_fab.DestroyText();
					DisplayLoadCheckpointMenu(button);
				})
			);
			load_checkpoint_button.depth = 10;
			load_checkpoint_button.onOverOutDelegate = btnOverTooltip;
		}
	}

	/// <summary>
	/// One tip is shown at random when Continue is pressed. Most are padded with spaces before the
	/// line break to a common width.
	/// </summary>
	private string[] tips = new string[] {
	    "Stuck? Pay attention to what the Buddies \nsay.",
	    "Getting hurt? Make sure Shield Buddy's   \nbattery is topped up.",
	    "Want firepower? Make sure Gun Buddy's    \nbattery is topped up.",
	    "Collect nanodust - you need it for       \nrepairs and some weapons.",
	    "You can fire multiple missiles in one    \nturn.",
	    "Watch the bullet and enemy paths and     \ncarefully plan your aiming and dodging.",
	    "Never underestimate how useful           \nmanipulating gravity can be.",
	    "Remember you can reload a Checkpoint. Do \nbetter to improve your chances.",
	    "Repair Buddy will fix you over time, if  \nyou have enough nanodust...",
	    "Slide the power core up and down to      \ncircumvent damage.",
	    "Combine missiles and gravity weapons to  \ncreate new attack patterns.",
	    "Laser damage is cumulative, stay focussed\non one target.",
	    "Gravity Wells pull. Gravity Waves push.  ",
		"Shield Buddy is at the top, Repair Buddy \nthe middle and Gun Buddy below.",
		"The Scroll Wheel also moves the power core up and down.",
		"Right Mouse Button for weapons menu."
	};

	/// <summary>
	/// Walks the player through tutorial steps in a fixed order, skipping each one whose
	/// achievement flag is already set. The steps are: plot a move, bend it, end the turn, open the
	/// weapon menu, move the power slider, then meet the shield, gun and repair buddies. Each step
	/// hides the bubble while not Paused, repeats its hint every five real seconds and keeps the
	/// bubble aimed at the relevant control.
	/// </summary>
	private IEnumerator TutorialBubble()
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		TextBubble tutorial_bubble = go.AddComponent<TextBubble>();
		GameObject anchor = GameObject.Find("AnchorCenterRight");
		tutorial_bubble.speechAnchor = anchor;
		tutorial_bubble.h_align = VectorTextLabel.HorizAlign.Right;
		tutorial_bubble.text_size = VectorTextLabel.FontSize.Large;
		tutorial_bubble.text_colour = theme.ui_tutorialTextColour;
		tutorial_bubble.maxTextLines = 3;
		tutorial_bubble.speakNoise = theme.tutorialSpeakNoise;
		tutorial_bubble.startHidden = true;

		// Starting nagtimer at the current time makes the first hint appear on the first pass.
		float nagtimer = 0;
		if( !achievements.tutorial_movement )
		{
			nagtimer = Time.realtimeSinceStartup;
			// pathDraw exists only after the first pause, so this waits until then. The step ends
			// once the path length reaches 1.
			while( pathDraw == null || pathDraw.line.GetLength() < 1 )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
			    if( Time.realtimeSinceStartup > nagtimer )
			    {
			        nagtimer = Time.realtimeSinceStartup + 5;
			        tutorial_bubble.AddText("PILOT INDUCTION:\nDRAG TO\nPLOT MOVEMENT");
			    }
			    if( pathDraw != null )
			    {
			    	// Index 2 of the spline is the end handle, the same point EndPointDragged
			    	// clamps.
			    	Vector2 pos = pathDraw.line.spline_points[2];
			    	tutorial_bubble.x_origin_offset = pos.x - t.position.x;
			    	tutorial_bubble.y_origin_offset = pos.y - t.position.y;
			    }
				yield return null;
			}
			achievements.tutorial_movement = true;
		}
			
		if( !achievements.tutorial_movement_bend )
		{
			// not explicit about the bend so wait a responsible time to allow exploration 
			nagtimer = Time.realtimeSinceStartup;
			while( shipState != ShipState.Paused )
			{
				yield return null;
			}
			// Waits for a path of at least 0.7 before asking for a bend. The step ends when the
			// plotter reports that the midpoint was dragged.
			while( pathDraw.line.GetLength() < 0.7f )
			{
				yield return null;
			}

			while( !pathDraw.mid_tweaked )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("\nDRAG TO\nBEND MOVEMENT");
				}
			    if( pathDraw != null )
			    {
			    	Vector2 pos = pathDraw.line.spline_points[1];
			    	tutorial_bubble.x_origin_offset = pos.x - t.position.x;
			    	tutorial_bubble.y_origin_offset = pos.y - t.position.y;
			    }
				yield return null;
			}
			achievements.tutorial_movement_bend = true;
		}

		if( !achievements.tutorial_end_turn )
		{
			nagtimer = Time.realtimeSinceStartup;
			// Ends once the ship leaves Paused, that is, once the turn has been ended.
			while( shipState == ShipState.Paused )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("DOUBLE CLICK OR\nRIGHT MOUSE\nTO END TURN");
				}
			    if( pathDraw != null )
			    {
			    	Vector2 pos = pathDraw.line.spline_points[2];
			    	tutorial_bubble.x_origin_offset = pos.x - t.position.x;
			    	tutorial_bubble.y_origin_offset = pos.y - t.position.y;
			    }
				yield return null;
			}
			achievements.tutorial_end_turn = true;
		}
		
		if( !achievements.tutorial_weapon_menu )
		{
			nagtimer = Time.realtimeSinceStartup;
			// Completes when DrawMenu sets the flag as the weapon menu opens.
			while( !achievements.tutorial_weapon_menu )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("\nCLICK ANYWHERE ELSE\nFOR WEAPON MENU");
				}
				// Fixed offset 0.6 units to the right of the ship.
				tutorial_bubble.x_origin_offset = 0.6f;
				tutorial_bubble.y_origin_offset = 0;

				
				yield return null;
			}
		}
		
		if( !achievements.tutorial_power_balance )
		{
			nagtimer = Time.realtimeSinceStartup;
			float starting_y = dashboard.powerDragButton.transform.position.y;
			// Ends once the power slider has moved 0.1 world units from where it started.
			while( Mathf.Abs(starting_y - dashboard.powerDragButton.transform.position.y) < 0.1f )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("BALANCE POWER BETWEEN\nSHIELD AND GUN.\nDRAG OR SCROLL WHEEL.");
				}
				Vector2 offset = dashboard.powerDragButton.transform.position;
				tutorial_bubble.x_origin_offset = offset.x - t.position.x+0.25f;
				tutorial_bubble.y_origin_offset = offset.y - t.position.y;
				yield return null;
			}
			achievements.tutorial_power_balance = true;
		}
		
		if( !achievements.tutorial_shield_buddy )
		{
			nagtimer = Time.realtimeSinceStartup;
			// Each buddy introduction lasts until the next turn is ended.
			while( shipState == ShipState.Paused )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("SHIELD SYSTEMS ARE\nCONTROLLED BY\nSHIELD BUDDY");
					dashboard.ShieldSay("TRINITY SYSTEMS SHIELD BUDDY AI V0.4a");
				}

				Vector2 offset = cam.ViewportToWorldPoint(new Vector2(0.1f,0.95f));
				tutorial_bubble.x_origin_offset = offset.x - t.position.x;
				tutorial_bubble.y_origin_offset = offset.y - t.position.y;
				yield return null;
			}
			achievements.tutorial_shield_buddy = true;
		}
		
		if( !achievements.tutorial_gun_buddy )
		{
			// Waits for the next pause first, because the previous step ended by leaving Paused.
			if( shipState != ShipState.Paused )
			{
				tutorial_bubble.Hide();
				while( shipState != ShipState.Paused ) { yield return null; }
				tutorial_bubble.Show();
			}
			nagtimer = Time.realtimeSinceStartup;
			while( shipState == ShipState.Paused )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("GUN SYSTEMS ARE\nCONTROLLED BY\nGUN BUDDY");
					dashboard.GunSay("TRINITY SYSTEMS GUN BUDDY AI V0.3a");
				}
				Vector2 offset = cam.ViewportToWorldPoint(new Vector2(0.1f,0.05f));
				tutorial_bubble.x_origin_offset = offset.x - t.position.x;
				tutorial_bubble.y_origin_offset = offset.y - t.position.y;
				yield return null;
			}
			achievements.tutorial_gun_buddy = true;
		}


		if( !achievements.tutorial_repair_buddy )
		{

			if( shipState != ShipState.Paused )
			{
				tutorial_bubble.Hide();
				while( shipState != ShipState.Paused ) { yield return null; }
				tutorial_bubble.Show();
			}
			nagtimer = Time.realtimeSinceStartup;
			while( shipState == ShipState.Paused )
			{
				if( shipState != ShipState.Paused )
				{
					tutorial_bubble.Hide();
					while( shipState != ShipState.Paused ) { yield return null; }
					tutorial_bubble.Show();
				}
				if( Time.realtimeSinceStartup > nagtimer )
				{
					nagtimer = Time.realtimeSinceStartup+5;
					tutorial_bubble.AddText("REPAIR SYSTEMS ARE\nCONTROLLED BY\nREPAIR BUDDY");
					dashboard.RepairSay("TRINITY SYSTEMS REPAIR BUDDY AI V74.9rc12");
				}
				Vector3 offset = dashboard.repairBuddy.transform.position;
				tutorial_bubble.x_origin_offset = offset.x - t.position.x+0.2f;
				tutorial_bubble.y_origin_offset = offset.y - t.position.y;
				yield return null;
			}
			achievements.tutorial_repair_buddy = true;
		}
		
		// The bubble is hidden after one last frame; the component stays on the ship.
		yield return null;
		tutorial_bubble.Hide();
	}
	
	/// <summary>
	/// Allowed only from Paused. It clears the planning UI, including the reticule, weapon menu,
	/// enemy paths and power slider, resets progress and restarts time.
	/// </summary>
	private void tr_Move()
	{
		if( shipState != ShipState.Paused )
			throw new BadStateChange(shipState, ShipState.Moving);

		dashboard.HideSpeechBubbles(true);

		HideMoveReticule();
		CloseMenu();
		BaddieHidePaths();
		moveProgressPixels = 0;
		// Zero means unset. Update_State_Moving seeds it from the ship's position on its first
		// step.
		last_supposed_pos = Vector2.zero;
		dashboard.powerDragButton.Hide();
		StartTime(true);
		setState(ShipState.Moving);
	}

	/// <summary>
	/// Starts from Moving or Paused and ignores repeats. It restores normal time, hides the
	/// dashboard, starts the explosions that end in a reload and stops all weapons. It then hands
	/// the ship to physics with strong gravity and free rotation.
	/// </summary>
	private void tr_Die()
	{
		if( shipState == ShipState.Dying || shipState == ShipState.Dead ) return;
		if( shipState != ShipState.Moving && shipState != ShipState.Paused )
			throw new BadStateChange(shipState, ShipState.Dying);

		StartTime(false);
		HideMoveReticule();
		// With the dashboard inactive from here on, the Say methods return early in Dying and
		// Dead.
		dashboard.gameObject.SetActive(false);
		StartCoroutine(FlamingTrail());

		setState(ShipState.Dying);
		ChangeWeapon(null);
		rigidbody2D.isKinematic = false;
		rigidbody2D.gravityScale = 10f;
		rigidbody2D.fixedAngle = false;
		
	}

	/// <summary>
	/// Ten massive explosions with gaps of 0.05·i seconds (0, 0.05, … 0.45, about 2.25 seconds in
	/// all), then a reload at the saved checkpoint.
	/// </summary>
	private IEnumerator FlamingTrail()
	{
		MTSSoundManager.instance.ShipExplode();
		for( int i = 0; i < 10; ++i )
		{
			ExplosionFactory.GetExplosion(ExplosionFactory.ExplosionType.MASSIVE, t.position, t.rotation);
			yield return new WaitForSeconds(0.05f * i);
		}
		SpawnAtCheckpoint();
	}
	
	/// <summary>
	/// Reached from Update_State_Dying. Because the state is Dead before the powers are zeroed, the
	/// low battery warnings are dropped, and 0 is in range so no exception is thrown.
	/// </summary>
	private void tr_Dead()
	{
		if( shipState != ShipState.Dying )
			throw new BadStateChange(shipState, ShipState.Dead);
		
		setState(ShipState.Dead);
		gunPower = 0;
		shieldPower = 0;
		MTSSoundManager.instance.Music(MTSSoundManager.AvailableMusic.GameOver);
	}
	#endregion
	
	#region Movement Zone
	private Vector2 last_supposed_pos = Vector2.zero;
	private void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Moves the ship by setting its velocity rather than its position, so physics collisions still
	/// occur. last_supposed_pos tracks the ideal point on the path rather than the real position.
	/// Each step's velocity therefore reproduces the path's shape, but any shift from a collision
	/// is not pulled back.
	/// </summary>
	private void Update_State_Moving()
	{
		// reconstruct optimal direction from velocity produced by rigidbody2D.MovePosition
		if( last_supposed_pos == Vector2.zero )
		{
			last_supposed_pos = t.position;
		}
		// For example, with moveSpeed 1 and a 0.02 s physics step, progress advances 0.02 units.
		moveProgressPixels += moveSpeed * Time.deltaTime;
		if( moveProgressPixels > pathDraw.line.GetLength() ) moveProgressPixels = pathDraw.line.GetLength();
		Vector2 position_on_line = pathDraw.line.GetNumPixelsThroughPath(moveProgressPixels);
		Vector2 moveVelocity = position_on_line - last_supposed_pos;
		// Dividing by the step time turns the displacement into units per second. For example,
		// 0.02 over 0.02 s gives 1.
		rigidbody2D.velocity = moveVelocity * (1.0f/Time.deltaTime);
		last_supposed_pos += moveVelocity;

		// Animation clip suffix by health: below 0.4 uses Damage2, below 0.8 uses Damage1,
		// otherwise no suffix.
		string damage = string.Empty;
		if( gamestate.GetHealth() < 0.4f )
			damage = "Damage2";
		else if( gamestate.GetHealth() < 0.8f )
			damage = "Damage1";

		moveVelocity.Normalize();
		// A normalized y above 0.6, about 37° up, selects the up clip, and below -0.6 selects the
		// down clip. The level clip is replayed every step.
		if( moveVelocity.y > 0.6f )
		{
			if( shipAnimDir != 1 )
				anim.Play("ShipUp"+damage);
			shipAnimDir = 1;
		}
		else if( moveVelocity.y < -0.6f )
		{
			if( shipAnimDir != 2 )
				anim.Play("ShipDown"+damage);
			shipAnimDir = 2;
		}
		else
		{
			anim.Play("Ship"+damage);
			shipAnimDir = 0;
		}
		
		secondsMoving += Time.deltaTime;
		
		// if it's about to end slow time gracefully to finish...
		float left_to_go_px = pathDraw.line.GetLength() - moveProgressPixels;
		if( left_to_go_px <= 0.1f )
		{
			Time.timeScale = 1.0f - (0.1f-left_to_go_px)*8f;
			Time.fixedDeltaTime = 0.02f * Time.timeScale;
		}
		
		// Progress is clamped to the length above, so this comparison is met exactly at the end.
		if( moveProgressPixels >= pathDraw.line.GetLength() )
		{
			tr_Pause();
		}
	}
	
	/// <summary>
	/// Uses constantMoveSpeed as a countdown, lowering it by 0.5 each physics step. The step that
	/// finds it at zero or below sets it to 0 and moves to Dead. With the default 0.3, that takes
	/// two steps.
	/// </summary>
	private void Update_State_Dying()
	{
		if( constantMoveSpeed > 0 )
		{
			constantMoveSpeed -= 0.5f;
		}
		else
		{
			constantMoveSpeed = 0;
			tr_Dead();
		}
	}
	
	private void Update_State_Dead()
	{
	}
	#endregion
	
	#region Pause Zone

	/// <summary>
	/// The button manager gets first use of each event. Otherwise a left click in the right 20% of
	/// the screen, or any right click, toggles the hex weapon menu, but only outside loadout mode.
	/// </summary>
	private void OnGUI_State_Paused()
	{
		if( weaponHasUI )
		{
			return;
		}
		Event e = Event.current;
		if( MTSButton.Manager.handleOnGUI() )
		{
		}
		else if( e.isMouse && e.button == 0 && e.type == EventType.MouseDown
				&& cam.ScreenToViewportPoint(Input.mousePosition).x > 0.8f
			|| e.isMouse && e.button == 1 && e.type == EventType.MouseDown )
		{
			if( !adjust_loadout ) 
			{
				if( uiState == UIState.Nothing )
				{
					uiState = UIState.Menu;
					menu_click_position = cam.ScreenToWorldPoint(Input.mousePosition);
					// HACK to ensure the angle to the menu is obtuse at the end of the line for aesthetics
					if( Vector2.Distance(pathDraw.line.points2[2], menu_click_position) < 0.3f)
					{
						// Pushes the point 0.3 units further along x on the side it already lies.
						// For example, a click 0.1 right of the end point ends up 0.4 right.
						if( menu_click_position.x >= pathDraw.line.points2[2].x )
							{
							menu_click_position.x += 0.3f;
						}
						else
						{
							menu_click_position.x += -0.3f;
						}
					}
					// The menu itself always opens at viewport point (0.8, 0.5), wherever the
					// click was.
					DrawMenu((Vector2)cam.ScreenToWorldPoint(cam.ViewportToScreenPoint(new Vector3(0.8f, 0.5f, 0.0f))));
				}
				else if( uiState == UIState.Menu )
				{
					CloseMenu();
				}
			}
		}
	}
	
	/// <summary>
	/// Groups weapon variant buttons by weapon class, with one list and label per WeaponClass
	/// value, indexed by that value cast to int. This relies on the enum values running from 0
	/// without gaps. Classes with no weapon keep an empty list and an empty label.
	/// </summary>
	private void DrawMenu(Vector2 position)
	{
		achievements.tutorial_weapon_menu = true;
		
		List<List<MTSButton>> gen = new List<List<MTSButton>>();
		List<string> labels = new List<string>();
		foreach( WeaponClass weapon_class in System.Enum.GetValues(typeof(WeaponClass)) )
		{
			gen.Add(new List<MTSButton>());
			labels.Add(string.Empty);
		}

		//generates menu hierarchy from list of Weapons that specify which they are and which they want as a submenu name
		foreach( IShipWeapon weapon in weapons )
		{
			if( weapon != weaponNormalShot )
			{
				// Underscores in the class name become spaces, so a class named A_B is labelled
				// "<< A B".
				labels[(int)weapon.getWeaponClass()] = "<< "+weapon.getWeaponClass().ToString().Replace("_", " ");
				foreach( MTSButton g in weapon.GetVariantButtons(menu_click_position, this) )
				{
					gen[(int)weapon.getWeaponClass()].Add(g);
				}
			}
		}
		
		hexmenu.SetPosition(position);
		hexmenu.SetButtons(gen, labels);
		hexmenu.Show();
	}
	
	/// <summary>
	/// Does nothing unless the menu is open, so tr_Move can call it unconditionally.
	/// </summary>
	public void CloseMenu()
	{
		if( uiState == UIState.Menu )
		{
			uiState = UIState.Nothing;
			hexmenu.Close();
	    }
	}
	
	/// <summary>
	/// The plotter's handles are wired to the drag and double-click callbacks, and the end-point
	/// hint coroutine starts once alongside it. Both ends are then placed on the ship, giving a
	/// zero-length path until it is dragged.
	/// </summary>
	private void DrawMoveReticule()
	{
		if( pathDraw == null )
		{
			pathDraw = new PathPlotter((Vector2)t.position, 10, 999, new DragDelegate(MidPointDragged), new DragDelegate(EndPointDragged), new DoubleClickDelegate(EndPointDoubleClick), "SHIP", null, MTSButton.Style.ROUND);
			StartCoroutine(EndPointHelp());
		}
		pathDraw.Show();
		pathDraw.ClearMidpointTweak();
		pathDraw.SetStartPosition((Vector2)Camera.main.WorldToScreenPoint(t.position));
		pathDraw.SetEndPosition((Vector2)Camera.main.WorldToScreenPoint(t.position));
	}

	private GameObject[] GetBaddiesOnScreen()
	{
		List<GameObject> go_baddies = new List<GameObject>();

		// The radius is the camera width in pixels used as a world distance, so the renderer
		// visibility test is what limits the result to on-screen objects.
		Collider2D[] c2ds = Physics2D.OverlapCircleAll(t.position, cam.pixelWidth);
		foreach( Collider2D c2d in c2ds )
		{
			if( c2d.renderer.isVisible )
			{
				go_baddies.Add(c2d.gameObject);
			}
		}

		return go_baddies.ToArray();
	}

	private void BaddieDrawPaths()
	{
		GameObject[] baddies = GetBaddiesOnScreen();
		foreach( GameObject go in baddies )
		{
			// Each object receives the move duration, which is path length divided by moveSpeed.
			// For example, length 3 at speed 1 gives 3 seconds. Objects without a DrawTacticalPath
			// receiver ignore the message.
			go.SendMessage("DrawTacticalPath", pathDraw.line.GetLength()/moveSpeed, SendMessageOptions.DontRequireReceiver); 
		}
	}

	private void BaddieHidePaths()
	{
		GameObject[] baddies = GetBaddiesOnScreen();
		foreach( GameObject go in baddies )
		{
			go.SendMessage("HideTacticalPath", SendMessageOptions.DontRequireReceiver); 
		}
	}

	private void HideMoveReticule()
	{
		pathDraw.Hide();
		// Reaches every component on the ship that has a WeaponUnplotTactical method.
		SendMessage("WeaponUnplotTactical", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Restores normal time. By default it is allowed only from Paused; death, reloads and the
	/// title screen pass false to skip that check.
	/// </summary>
	private void StartTime(bool checkState = true)
	{
		if( checkState && shipState != ShipState.Paused )
			throw new UnexpectedState(ShipState.Paused, shipState);
		Time.timeScale = 1.0f;
		Time.fixedDeltaTime = 0.02f * Time.timeScale; // default = 0.02;
	}

	/// <summary>
	/// Freezes time before the state changes to Paused or Repair, so it accepts only the states
	/// those transitions start from. fixedDeltaTime is zeroed along with the scale.
	/// </summary>
	private void StopTime()
	{
		if( shipState != ShipState.Repair && shipState != ShipState.Moving && shipState != ShipState.Setup )
			throw new UnexpectedState("Trying to StopTime() when not Moving or in Setup! :"+shipState);
		if( Time.timeScale != 0.0f )
		{
			Time.timeScale = 0.0f;
			Time.fixedDeltaTime = 0f;
		}
	}
	#endregion
	
	#region Interface for weapons
	/// <summary>
	/// Every weapon is notified first. The new weapon then starts firing and, if the ship is paused
	/// with a path, plots its tactical lines at once. Null falls back to the normal shot, except in
	/// Dying and Dead, where no weapon fires.
	/// </summary>
	public void ChangeWeapon(IShipWeapon new_weapon)
	{
		foreach( IShipWeapon weapon in weapons )
		{
			weapon.OnWeaponChange(new_weapon);
		}

		if( new_weapon != null )
		{
			new_weapon.StartFiring();
			if( shipState == ShipState.Paused && pathDraw != null )
			{
				new_weapon.WeaponPlotTactical(pathDraw.line, moveSpeed);
			}
		}
		else if( shipState != ShipState.Dead && shipState != ShipState.Dying )
		{
			weaponNormalShot.StartFiring();
		}
	}
	
	public static float boss_start_real_time = 0;
	public static float boss_start_elapsed_time = 0;
	/// <summary>
	/// Zeroes the scroll speed and records both real and scaled start times. A call while the speed
	/// is already zero does nothing, so the saved speed is never overwritten with 0.
	/// </summary>
	public void BossPauseMovement() 
	{
		if( constantMoveSpeed != 0 )
		{
			oldConstantMoveSpeed = constantMoveSpeed;
			constantMoveSpeed = 0;
			boss_start_real_time = Time.realtimeSinceStartup;
			boss_start_elapsed_time = Time.time;
		}
	}

	/// <summary>
	/// Restores the speed and reports how long the boss took in scaled and real seconds. For
	/// example, "42 secs / 95 secs" means stopped time made the real duration longer.
	/// </summary>
	public void BossUnpauseMovement()
	{
		if( constantMoveSpeed == 0 )
		{
			constantMoveSpeed = oldConstantMoveSpeed;
			oldConstantMoveSpeed = 0;
			Notify(Mathf.RoundToInt(Time.time-boss_start_elapsed_time)+" secs / "+Mathf.RoundToInt(Time.realtimeSinceStartup-boss_start_real_time)+" secs");
			boss_start_real_time = 0;
			boss_start_elapsed_time = 0;
		}
	}
	
	public void SayGunBuddy(string text)
	{
		if( shipState == ShipState.Dead || shipState == ShipState.Dying) return; // dashboard deactive
		dashboard.GunSay(text);
	}

	public void SayShieldBuddy(string text)
	{
		if( shipState == ShipState.Dead || shipState == ShipState.Dying) return; // dashboard deactive
		dashboard.ShieldSay(text);
	}

	public void SayRepairBuddy(string text)
	{
		if( shipState == ShipState.Dead || shipState == ShipState.Dying) return; // dashboard deactive
		dashboard.RepairSay(text);
	}
	#endregion
	
	#region Mouse Interface
	/// <summary>
	/// Adjusts a drag delta so the handle stays inside the allowed screen area. Horizontally, that
	/// area runs from 5% of the width plus a scroll allowance plus another 15% of the width, out to
	/// the right edge. The allowance is path length times constantMoveSpeed, halved for the
	/// midpoint. For example, at 1000 px wide with length 200 and speed 0.3, min x is 50 + 60 + 150
	/// = 260 px.
	/// </summary>
	private void clampDeltaToBounds(ref Vector2 delta, Vector2 position, float buffer_size, bool half_way = false)
	{
		float path_length = pathDraw.line.GetLengthSP() / (moveSpeed);
		path_length = pathDraw.line.GetLengthSP(); // page width independant
		float scrollDelta = 0;
		if( !half_way )
		{
			scrollDelta = path_length * constantMoveSpeed;
		}
		else
		{
			scrollDelta = (path_length/2f) * constantMoveSpeed;
		}

		Vector2 top_left = (Vector2)cam.ViewportToScreenPoint(new Vector2(0.05f, 1+0));
		Vector2 bottom_right = (Vector2)cam.ViewportToScreenPoint(new Vector2(1, 0));
		top_left.x += scrollDelta;
		top_left.x += Camera.main.pixelWidth*0.15f;
		float min_x = top_left.x;
		float min_y = bottom_right.y;
		float max_y = top_left.y;
		float max_x = bottom_right.x;
		
		// The handle's world position is converted to pixels to match the bounds, and delta is
		// corrected by exactly the overshoot on each axis.
		Vector2 finalPosition = (Vector2)cam.WorldToScreenPoint(position)+delta;
		if( finalPosition.x < min_x )
		{
			delta.x += min_x - finalPosition.x;
		}
		if( finalPosition.x > max_x )
		{
			delta.x += max_x - finalPosition.x;
		}
		if( finalPosition.y < min_y )
		{
			delta.y += min_y - finalPosition.y;
		}
		if( finalPosition.y > max_y )
		{
			delta.y += max_y - finalPosition.y;
		}
	}
	#endregion
	
	#region Inanimate object zone
	
	/// <summary>
	/// Counts every scrape for achievements but shakes the camera only after half a real second
	/// without scraping. Since the time stamp is refreshed on every call, continuous contact shakes
	/// once, at its start.
	/// </summary>
	private void ScrapeFX(Transform pos)
	{
		achievements.scraping++;
		
		if( (Time.realtimeSinceStartup - lastScrapeTime) > 0.5f )
		{
			Hashtable args = new Hashtable();
			args.Add("amount", new Vector3(0,0,2));
			args.Add("time", 0.5f);
			// The shake ignores time scale, so it still plays while time is stopped.
			args.Add("ignoretimescale", true);
			iTween.ShakeRotation(cam.gameObject, args);
		}
		
		lastScrapeTime = Time.realtimeSinceStartup;
	}
	private float lastScrapeTime = 0.0f;
	#endregion
	
	#region callbacks
	private TextBubble notify;
    /// <summary>
    /// Creates a centred, fading bubble on first use and reuses it afterwards. Each message starts
    /// its own hide coroutine.
    /// </summary>
    public void Notify(string text)
    {
        if( notify == null )
        {
            notify = go.AddComponent<TextBubble>();
            notify.h_align = VectorTextLabel.HorizAlign.Center;
            notify.v_align = VectorTextLabel.VertAlign.Middle;
            notify.maxTextLines = 10;
            notify.speechNoticeFade = true;
            notify.text_colour = theme.ui_normal;
            notify.text_size = VectorTextLabel.FontSize.Large;
            notify.speechAnchor = cam.gameObject; // center screen
            notify.speechLine = false;
        }
        notify.SetText(text);
        StartCoroutine(HideNotify(5));
    }

    /// <summary>
    /// The five seconds are counted in real time and only from the next Paused state, so a message
    /// shown mid-move stays up through that move.
    /// </summary>
    IEnumerator HideNotify(float secs)
    {
     	while( shipState != ShipState.Paused )
     		yield return null;
	    float end_time = Time.realtimeSinceStartup + secs;
	    while( Time.realtimeSinceStartup < end_time )
	    	yield return null;
    	notify.Hide();
    }

	/// <summary>
	/// Runs for the ship's life. While paused with a valid path, it swaps the end handle's text
	/// every real second: (t/2) % 1 below 0.5 is the first half of each two-second cycle. For
	/// example, t = 3.2 gives 0.6, so the weapons text is shown.
	/// </summary>
	IEnumerator EndPointHelp()
	{
		while( true )
		{
			yield return null;
			if( shipState == ShipState.Paused && pathDraw != null && pathDraw.PathValid() )
			{
				if( (Time.realtimeSinceStartup/2f) % 1f < 0.5f )
				{
					pathDraw.SetEndText("    SHIP\n\nDOUBLE CLICK\n   TO MOVE  ");
				}
				else
				{
					pathDraw.SetEndText("    SHIP\n\nRIGHT MOUSE \n FOR WEAPONS");
				}
			}
		}
	}


	/// <summary>
	/// Throws unless Paused and ignores drags while the weapon menu is open. After clamping and
	/// moving the end, an invalid path shows TOO SHORT, and enemy and weapon tactical lines are
	/// redrawn.
	/// </summary>
	void EndPointDragged(MTSButton button, Vector2 delta)
	{
		if(shipState != ShipState.Paused)
			throw new UnexpectedState(ShipState.Paused, shipState);
		if( uiState != UIState.Nothing ) return;

		clampDeltaToBounds(ref delta, pathDraw.line.spline_points[2], endPointSize);

		pathDraw.SetEndPositionDelta(delta);
		if( !pathDraw.PathValid() )
			pathDraw.SetEndText("TOO SHORT");
		UpdateTacLinesBasedOnNewPath();
	}

	void EndPointDoubleClick(MTSButton button)
	{
		if(shipState != ShipState.Paused)
			throw new UnexpectedState(ShipState.Paused, shipState);
		if( uiState != UIState.Nothing ) return;
		if( !pathDraw.PathValid() )
			return;
		EndTurn();
	}

	/// <summary>
	/// Clamped with the halved allowance, then passed to EndPointDragged with a zero delta to rerun
	/// validation and redraw the tactical lines.
	/// </summary>
	void MidPointDragged(MTSButton button, Vector2 delta)
	{
		if(shipState != ShipState.Paused)
			throw new UnexpectedState(ShipState.Paused, shipState);
		if( uiState != UIState.Nothing ) return;
		clampDeltaToBounds(ref delta, pathDraw.line.spline_points[1], endPointSize, true);
		pathDraw.SetMiddlePositionDelta(delta);
		EndPointDragged(button, Vector2.zero);
	}

	private void UpdateTacLinesBasedOnNewPath()
	{
		BaddieDrawPaths();
		foreach( IShipWeapon weapon in weapons )
		{
			weapon.WeaponPlotTactical(pathDraw.line, moveSpeed);
		}
	}

	/// <summary>
	/// Lets a weapon refresh enemy paths without replotting every weapon's own lines.
	/// </summary>
	public void WeaponRequestsUpdateTacLines()
	{
		BaddieDrawPaths();
	}

	public void FinishedFabricating(FabGeneric builtItem)
	{
		SayRepairBuddy("BUILT A: "+builtItem);
	}
	#endregion

	/// <summary>
	/// With a checkpoint name, records it and the level in the save and saves before loading.
	/// Without one, it reloads the given or current level, and Start then uses whatever checkpoint
	/// is already saved. Time is restored and all buttons are removed before the load.
	/// </summary>
	private void SpawnAtCheckpoint(string level_name=null, string named_checkpoint = null)
	{
		Debug.Log("SpawnAtCheckpoint: "+level_name+" "+named_checkpoint);
		if( named_checkpoint != null )
		{
			gamestates.checkpoint_name = named_checkpoint;
			gamestates.level_name = level_name;
			gamestates.Save(this, true);
		}
		StartTime(false);
		MTSButton.Manager.RemoveAllButtons();
		Application.LoadLevel(level_name!=null?level_name:Application.loadedLevelName);
	}
}
