/*
 * Builds and runs an in-game repair screen: a grid of outlined, labelled boxes drawn with
 * Vectrosity lines, in three headed columns, where subsystem upgrades are switched on against a
 * nanodust balance. OpenRepairScreen builds the layout once through Setup and then shows it. OnGUI
 * turns mouse-downs into hit tests over the static BoxWithText.boxes list, and the hit button sets
 * a flag on the shared static SubsystemStatus and recolours itself. Buttons and the balance label
 * subscribe to SubsystemStatus so they update when nanodust changes. Awake must run before
 * OpenRepairScreen, since it loads that status and sets the colours the buttons read while they
 * are built.
 */
using UnityEngine;
using System.Collections.Generic;

using Vectrosity;

/// <summary>
/// As a nanodust observer the component itself only keeps the balance label current; the individual
/// buttons subscribe on their own.
/// </summary>
public class RepairLogic : MonoBehaviour , SubsystemStatus.INanoDustObserver {
	/// <summary>
	/// Shared by every RepairLogic and by the nested button classes, which read it in their
	/// constructors and handlers; Awake loads it only while it is still null, so the first loaded
	/// status survives later instances.
	/// </summary>
	public static SubsystemStatus subsystemStatus;
	private Camera cam;
	/// <summary>
	/// Filled once from the main camera's AudioSource components in Awake and then kept for all
	/// later instances.
	/// </summary>
	public static AudioSource[] audios;

	/// <summary>
	/// Awake copies these three colours into BoxWithText's static fields, which are what the boxes
	/// actually read, so edits made after Awake do not reach the boxes.
	/// </summary>
	public Color activeColour = Color.green;
	public Color unavailableColour = Color.grey;
	public Color errorColour = Color.red;
	
	//* * * * * *    UI / setup     * * * * * *
	private Rect bounds;

	/// <summary>
	/// Created in Setup, so OpenRepairScreen also uses it as its "layout already built" test.
	/// </summary>
	private VectorLine background;
	/// <summary>
	/// Built once and kept even if Setup runs again; its click handler closes the screen.
	/// </summary>
	private MTSButton doneButton;

	public Material buttonLine;

	private VectorTextLabel nanodustLabel;

	/// <summary>
	/// Arguments are name, sub-column count, sub-row count, in that order; Setup gives each column
	/// an equal share of the width and splits it into this grid of cells.
	/// </summary>
	private Column[] columns = new Column[] {
		new Column("OFFENSIVE", 4, 6),
		new Column("DEFENSIVE", 2, 6),
		new Column("TACTICAL", 3, 6),
	};

	/// <summary>
	/// OnGUI ignores all input while this is false.
	/// </summary>
	private bool repairScreenOpen = false;

	/// <summary>
	/// Replaced by each OpenRepairScreen call and invoked from CloseRepairScreen.
	/// </summary>
	private RepairsComplete repairsCompleteDelegate;

	public delegate void RepairsComplete();

	/// <summary>
	/// An outlined box with a centred label; every instance adds itself to the static boxes list,
	/// which drives hit testing and show/hide for the whole screen, column headers included.
	/// </summary>
	private class BoxWithText {

		/// <summary>
		/// Set from the RepairLogic inspector colours in Awake, which must happen before any box is
		/// coloured with them.
		/// </summary>
		public static Color activeColour;
		public static Color unavailableColour;
		public static Color errorColour;

		/// <summary>
		/// Selects which horizontal edge is drawn as dashes; with the negative heights Setup
		/// passes, the edge at y is the lower one (BOTTOM) and the edge at y - h the upper one
		/// (TOP).
		/// </summary>
		public enum DottedBorder { NONE, TOP, BOTTOM, LEFT, RIGHT, TOPBOTTOM }

		/// <summary>
		/// Registration order decides which box wins a click when boxes overlap, since getHit
		/// returns the first match; Setup clears it before rebuilding.
		/// </summary>
		public static List<BoxWithText> boxes = new List<BoxWithText>();

		public string text { get { return label.text; } set { label.text = value; } }
		public Color textColour { get { return label.colour; } set { label.colour = value; } }

		/// <summary>
		/// Corner position and size in screen pixels; Setup passes h as a negative number, so y is
		/// the lower edge and y - h the upper edge.
		/// </summary>
		public float x, y, w, h;

		private VectorTextLabel label;
		private VectorLine line;

		public BoxWithText(string text, float x, float y, float w, float h, DottedBorder dottedBorder = DottedBorder.NONE) {
			this.x = x;
			this.y = y;
			this.w = w;
			this.h = h;
			// Centre of the box: for x=100, y=200, w=60, h=-40 the label sits at (130, 220).
			label = new VectorTextLabel(new Vector2(x + w / 2, y - h / 2), Color.white, 
			                            VectorTextLabel.FontSize.Small, text, 
			                            VectorTextLabel.HorizAlign.Center, 
			                            VectorTextLabel.VertAlign.Middle);

			// Vectrosity draws this line's points in pairs as separate segments, so each solid
			// edge or dash below adds exactly two points; 100 slots cover the widest case of two
			// dashed edges of about eleven dashes each plus two solid edges, 48 points.
			line = new VectorLine("Border", new Vector2[100], null, 2.0f);

			// Next free slot in the point array, passed by reference to DottedLine so each edge
			// appends after the previous one.
			int pindex = 0;
			if (dottedBorder == DottedBorder.BOTTOM || dottedBorder == DottedBorder.TOPBOTTOM) {
				DottedLine(new Vector2(x, y), new Vector2(x + w, y), ref pindex);
			} else {
				line.points2[pindex++] = new Vector2(x, y);
				line.points2[pindex++] = new Vector2(x + w, y);
			}

			if (dottedBorder == DottedBorder.LEFT) {
				DottedLine(new Vector2(x + w, y), new Vector2(x + w, y), ref pindex);
			} else {
				line.points2[pindex++] = new Vector2(x + w, y);
				line.points2[pindex++] = new Vector2(x + w, y - h);
			}

			if (dottedBorder == DottedBorder.TOP || dottedBorder == DottedBorder.TOPBOTTOM) {
				DottedLine(new Vector2(x, y - h), new Vector2(x + w, y - h), ref pindex);
			} else {
				line.points2[pindex++] = new Vector2(x, y - h);
				line.points2[pindex++] = new Vector2(x + w, y - h);
			}

			if (dottedBorder == DottedBorder.RIGHT) {
				DottedLine(new Vector2(x, y), new Vector2(x, y - h), ref pindex);
			} else {
				line.points2[pindex++] = new Vector2(x, y);
				line.points2[pindex++] = new Vector2(x, y - h);
			}

			// Drawn once here; Hide and Show afterwards only toggle the line's active flag, so the
			// geometry never changes after construction.
			line.Draw();
			
			boxes.Add(this);
		}

		/// <summary>
		/// Each step of 0.1 adds one dash from 25% to 75% of that step: from (0,0) to (100,0) the
		/// first dashes run 2.5–7.5 and 12.5–17.5. Float accumulation of i decides whether a last
		/// step near 1.0 runs; Vector2.Lerp clamps t at 1, so such a dash collapses onto the end
		/// point.
		/// </summary>
		private void DottedLine(Vector2 start, Vector2 end, ref int pindex) {
			float inc = 0.1f;
			for (float i = 0; i <= 1.0f; i += inc) {
				Vector2 p1 = Vector2.Lerp(start, end, i + (inc * 0.25f));
				Vector2 p2 = Vector2.Lerp(start, end, i + (inc * 0.75f));
				line.points2[pindex++] = p1;
				line.points2[pindex++] = p2;
			}
		}

		/// <summary>
		/// Assumes h is zero or negative, as Setup passes it: for y=100, h=-50 the vertical range
		/// is 100 to 150 inclusive; with a positive h no point would match.
		/// </summary>
		public bool isHit(float x, float y) {
			return x >= this.x && x <= this.x + w && y >= this.y && y <= this.y - h;
		}

		public void Hide() {
			line.active = false;
			label.Hide();
		}

		public void Show() {
			line.active = true;
			label.Show();
		}

		/// <summary>
		/// Linear scan in registration order; returns the first box containing the point, or null
		/// when none does.
		/// </summary>
		public static BoxWithText getHit(float x, float y) {
			foreach (BoxWithText box in boxes) {
				if (box.isHit(x, y)) return box;
			}
			return null;
		}

		/// <summary>
		/// Runs the hit box's OnClick; if that throws NotEnoughNanoDust or PrereqNotMet, the box's
		/// text turns errorColour instead, and any other exception propagates. The box is returned
		/// even then, so OnGUI still consumes the event.
		/// </summary>
		public static BoxWithText clickOn(float x, float y) {
            BoxWithText box = getHit(x, y);

            if (box != null) {
                try {
                    box.OnClick();
                }
                catch (SubsystemStatus.NotEnoughNanoDust)
                {
                    box.textColour = errorColour;
                }
                catch (SubsystemStatus.PrereqNotMet)
                {
                    box.textColour = errorColour;
                }
            }
			return box;
		}

		public static void HideAll() {
			foreach (BoxWithText box in boxes) box.Hide();
		}

		public static void ShowAll() {
			foreach (BoxWithText box in boxes) box.Show();
		}

		/// <summary>
		/// Plain boxes such as the column headers reach this when clicked; only subclasses supply
		/// real behaviour.
		/// </summary>
		public virtual void OnClick() {
			Debug.LogError("SHOULD NOT INVOKE BASE CLASS OnClick!!!!");
		}
		
	}

	/// <summary>
	/// Base for the upgrade cells; its constructor draws and registers the box first, then
	/// subscribes it to nanodust changes, so subsystemStatus must already be loaded by Awake.
	/// </summary>
	private class RepairButton : BoxWithText, SubsystemStatus.INanoDustObserver {

		public RepairButton(string name, float x, float y, float w, float h, DottedBorder dottedBorder = DottedBorder.NONE) :
			base(name, x, y, w, h, dottedBorder)
		{
			subsystemStatus.AddNanoDustObserver(this);
		}

		/// <summary>
		/// Marks the cell as owned by painting it in the active colour.
		/// </summary>
		public void nowActive(bool no_sound = false) {
			this.textColour = activeColour;
		}
		public override void OnClick ()
		{
			Debug.LogWarning("SHOULD NOT GET CALLED (OnClick)!");
		}

        /// <summary>
        /// Called by subsystemStatus with the new balance; subclasses that track a purchasable flag
        /// override it.
        /// </summary>
        public virtual void OnNanoDustChange(float nanodust_available) {
				Debug.LogWarning("SHOULD NOT GET CALLED! (OnNanoDustChange)");
		}

	}

	/// <summary>
	/// Grid size for one top-level column of the screen; sub_columns splits its width and sub_rows
	/// its height below the header.
	/// </summary>
	private class Column {
		public string name;
		public int sub_rows;
		public int sub_columns;
		public Column(string name, int sub_columns, int sub_rows) {
			this.name = name;
			this.sub_rows = sub_rows;
			this.sub_columns = sub_columns;
		}
	}

	//AUTO SHOT
	private class AutoShot : RepairButton
	{
		/// <summary>
		/// Greys the cell when the balance is below the cost; the owned check runs second, so an
		/// already-owned feature shows active even when the balance is low.
		/// </summary>
		public AutoShot(float x, float y, float w, float h) : 
			base("AUTO\nSHOT", x, y, w, h, DottedBorder.BOTTOM) {
            if (subsystemStatus.nanodust < subsystemStatus.auto_shot_nanodust_cost) {
				textColour = unavailableColour;
			}
            if (subsystemStatus.auto_shot) nowActive(true);
		}

        /// <summary>
        /// The colour follows the flag as read back after the assignment, not the assignment
        /// itself; if the assignment throws, clickOn catches it and the recolour never runs.
        /// </summary>
        public override void OnClick() {
            subsystemStatus.auto_shot = true;

            if (subsystemStatus.auto_shot) nowActive();
		}

        /// <summary>
        /// Owned cells keep the active colour whatever the balance; otherwise, with a cost of 10, a
        /// balance of 7 greys the cell and 12 turns it white.
        /// </summary>
        public override void OnNanoDustChange(float nanodust_available) {
            if (!subsystemStatus.auto_shot && nanodust_available < subsystemStatus.auto_shot_nanodust_cost) {
				textColour = unavailableColour;
			} else if (!subsystemStatus.auto_shot) {
				textColour = Color.white;
			}
		}
	}
	//SMART SHOT
	private class SmartShot : RepairButton
	{
		/// <summary>
		/// Same pattern as AutoShot, keyed to smart_shot and its cost.
		/// </summary>
		public SmartShot(float x, float y, float w, float h) : 
			base("SMART\nSHOT", x, y, w, h, DottedBorder.TOP) {
            if (subsystemStatus.nanodust < subsystemStatus.smart_shot_nanodust_cost) {
				textColour = unavailableColour;
			}
            if (subsystemStatus.smart_shot) nowActive(true);
		}

        public override void OnClick() {
            subsystemStatus.smart_shot = true;

            if (subsystemStatus.smart_shot) nowActive();
		}

        public override void OnNanoDustChange(float nanodust_available) {
            if (!subsystemStatus.smart_shot && nanodust_available < subsystemStatus.smart_shot_nanodust_cost) {
				textColour = unavailableColour;
			} else if (!subsystemStatus.smart_shot) {
				textColour = Color.white;
			}
		}
	}
	//LOW SHOT POWER
	private class LowShotPower : RepairButton
	{
		/// <summary>
		/// Same pattern as AutoShot, keyed to low_shot_power and its cost; the medium and high shot
		/// power cells below follow it too.
		/// </summary>
		public LowShotPower(float x, float y, float w, float h) : 
			base("LOW\nSHOT\nPOWER", x, y, w, h, DottedBorder.BOTTOM) {
            if (subsystemStatus.nanodust < subsystemStatus.low_shot_power_nanodust_cost) {
				textColour = unavailableColour;
			}
            if (subsystemStatus.low_shot_power) nowActive(true);
		}

        public override void OnClick() {
            subsystemStatus.low_shot_power = true;

            if (subsystemStatus.low_shot_power) nowActive();
		}

        public override void OnNanoDustChange(float nanodust_available) {
            if (!subsystemStatus.low_shot_power && nanodust_available < subsystemStatus.low_shot_power_nanodust_cost) {
				textColour = unavailableColour;
			} else if (!subsystemStatus.low_shot_power) {
				textColour = Color.white;
			}
		}
	}
	//MED SHOT POWER
	private class MedShotPower : RepairButton
	{
		public MedShotPower(float x, float y, float w, float h) : 
			base("MED\nSHOT\nPOWER", x, y, w, h, DottedBorder.TOPBOTTOM) {
            if (subsystemStatus.nanodust < subsystemStatus.med_shot_power_nanodust_cost) {
				textColour = unavailableColour;
			}
            if (subsystemStatus.med_shot_power) nowActive(true);
		}

        public override void OnClick() {
            subsystemStatus.med_shot_power = true;

            if (subsystemStatus.med_shot_power) nowActive();
		}

        public override void OnNanoDustChange(float nanodust_available) {
            if (!subsystemStatus.med_shot_power && nanodust_available < subsystemStatus.med_shot_power_nanodust_cost) {
				textColour = unavailableColour;
			} else if (!subsystemStatus.med_shot_power) {
				textColour = Color.white;
			}
		}
	}
	//HIGH SHOT POWER
	private class HighShotPower : RepairButton
	{
		public HighShotPower(float x, float y, float w, float h) : 
			base("HIGH\nSHOT\nPOWER", x, y, w, h, DottedBorder.TOP) {
            if (subsystemStatus.nanodust < subsystemStatus.high_shot_power_nanodust_cost) {
				textColour = unavailableColour;
            }
            if (subsystemStatus.high_shot_power) nowActive(true);
            
		}

        public override void OnClick() {
            subsystemStatus.high_shot_power = true;

            if (subsystemStatus.high_shot_power) nowActive();

		}

        public override void OnNanoDustChange(float nanodust_available) {
            if (!subsystemStatus.high_shot_power && nanodust_available < subsystemStatus.high_shot_power_nanodust_cost) {
				textColour = unavailableColour;
			} else if (!subsystemStatus.high_shot_power) {
				textColour = Color.white;
			}
		}
	}
	//DUAL WIDE
	private class DualWide : RepairButton
	{
		/// <summary>
		/// Colour is fixed here and does not follow subsystemStatus; the cells below that only set
		/// a colour in their constructor behave the same way.
		/// </summary>
		public DualWide(float x, float y, float w, float h) : 
			base("DUAL\nWIDE", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//DUAL MED
	private class DualMed : RepairButton
	{
		public DualMed(float x, float y, float w, float h) : 
			base("DUAL\nMED", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//DUAL NARROW
	private class DualNarrow : RepairButton
	{
		public DualNarrow(float x, float y, float w, float h) : 
			base("DUAL\nNARROW", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	//MISSILE
	private class Missile : RepairButton
	{
		public Missile(float x, float y, float w, float h) : 
			base("MISSILE", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//HEAT SEEK
	private class HeatSeek : RepairButton
	{
		public HeatSeek(float x, float y, float w, float h) : 
			base("HEAT\nSEEK", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//HOMING
	private class Homing : RepairButton
	{
		public Homing(float x, float y, float w, float h) : 
			base("HOMING", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	
	//SPEED SLOW
	private class SpeedSlow : RepairButton
	{
		public SpeedSlow(float x, float y, float w, float h) : 
			base("SPEED\nSLOW", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//SPEED MED
	private class SpeedMed : RepairButton
	{
		public SpeedMed(float x, float y, float w, float h) : 
			base("SPEED\nMED", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//SPEED MED PERM
	private class SpeedMedPerm : RepairButton
	{
		public SpeedMedPerm(float x, float y, float w, float h) : 
			base("SPEED\nMED\nPERM", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//SPEED HIGH
	private class SpeedHigh : RepairButton
	{
		public SpeedHigh(float x, float y, float w, float h) : 
			base("SPEED\nHIGH", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//SPEED HIGH PERM
	private class SpeedHighPerm : RepairButton
	{
		public SpeedHighPerm(float x, float y, float w, float h) : 
			base("SPEED\nHIGH\nPERM", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	//GENERAL SHIELD
	private class GeneralShield : RepairButton
	{
		public GeneralShield(float x, float y, float w, float h) : 
			base("GENERAL\nSHIELD", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//FIXED FRONT SHIELD
	private class FixedFrontShield : RepairButton
	{
		public FixedFrontShield(float x, float y, float w, float h) : 
			base("FIXED\nFRONT\nSHIELD", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//ROTATE SHIELD
	private class RotateShield : RepairButton
	{
		public RotateShield(float x, float y, float w, float h) : 
			base("ROTATE\nSHIELD", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	
	//STRAIGHT MOVE
	private class StraightMove : RepairButton
	{
		public StraightMove(float x, float y, float w, float h) : 
			base("STRAIGHT\nMOVE", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//CURVED MOVE
	private class CurvedMove : RepairButton
	{
		public CurvedMove(float x, float y, float w, float h) : 
			base("CURVED\nMOVE", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = activeColour;
		}
	}
	//THREAT SENSOR
	private class ThreatSensor : RepairButton
	{
		public ThreatSensor(float x, float y, float w, float h) : 
			base("THREAT\nSENSOR", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//THREAT SENSOR PERM
	private class ThreatSensorPerm : RepairButton
	{
		public ThreatSensorPerm(float x, float y, float w, float h) : 
			base("THREAT\nSENSOR\nPERM", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	//SHOT LINES
	private class ShotLines : RepairButton
	{
		public ShotLines(float x, float y, float w, float h) : 
			base("SHOT\nLINES", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//SHOT LINES PERMANENT
	private class ShotLinesPerm : RepairButton
	{
		public ShotLinesPerm(float x, float y, float w, float h) : 
			base("SHOT\nLINES\nPERM", x, y, w, h, DottedBorder.TOP) {
			this.textColour = activeColour;
		}
	}
	//ENEMY PATH
	private class EnemyPath : RepairButton
	{
		public EnemyPath(float x, float y, float w, float h) : 
			base("ENEMY\nPATH", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//ENEMY PATH PERM
	private class EnemyPathPerm : RepairButton
	{
		public EnemyPathPerm(float x, float y, float w, float h) : 
			base("ENEMY\nPATH\nPERM", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = activeColour;
		}
	}
	//ENEMY HEALTH
	private class EnemyHealth : RepairButton
	{
		public EnemyHealth(float x, float y, float w, float h) : 
			base("ENEMY\nHEALTH", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//ENEMY HEALTH PERM
	private class EnemyHealthPerm : RepairButton
	{
		public EnemyHealthPerm(float x, float y, float w, float h) : 
			base("ENEMY\nHEALTH\nPERM", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	//ENEMY SHOT LINES
	private class EnemyShotLines : RepairButton
	{
		public EnemyShotLines(float x, float y, float w, float h) : 
			base("ENEMY\nSHOT\nLINES", x, y, w, h, DottedBorder.BOTTOM) {
			this.textColour = activeColour;
		}
	}
	//ENEMY SHOT LINES PERMANENT
	private class EnemyShotLinesPerm : RepairButton
	{
		public EnemyShotLinesPerm(float x, float y, float w, float h) : 
			base("ENEMY\nSHOT\nLINES\nPERM", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = activeColour;
		}
	}
	//ENEMY FIRE TIME
	private class EnemyFireTime : RepairButton
	{
		public EnemyFireTime(float x, float y, float w, float h) : 
			base("ENEMY\nFIRE\nTIME", x, y, w, h, DottedBorder.TOPBOTTOM) {
			this.textColour = unavailableColour;
		}
	}
	//ENEMY FIRE TIME PERM
	private class EnemyFireTimePerm : RepairButton
	{
		public EnemyFireTimePerm(float x, float y, float w, float h) : 
			base("ENEMY\nFIRE\nTIME\nPERM", x, y, w, h, DottedBorder.TOP) {
			this.textColour = unavailableColour;
		}
	}
	
	//* * * * * *     Audio     * * * * * *
	
	private enum AudioName { REPAIRED = 1, ERROR }
	
	#region MonoBehaviour methods
	/// <summary>
	/// Shared statics are filled only while null, so later instances reuse the first camera audio
	/// sources and status; the colour statics, by contrast, are overwritten by each instance's
	/// Awake.
	/// </summary>
	private void Awake() {
		cam = Camera.main;
		if (audios == null) audios = cam.GetComponents<AudioSource>();

		if (subsystemStatus == null) subsystemStatus = SubsystemStatus.Load();
		
		BoxWithText.activeColour = activeColour;
		BoxWithText.unavailableColour = unavailableColour;
		BoxWithText.errorColour = errorColour;
	}
	
	/// <summary>
	/// Maps a 0–1 fraction to pixels: with bounds.x=100 and width 800, 0.5 gives 500.
	/// </summary>
	private float getXcoords(float x_as_percent) {
		return x_as_percent * bounds.width + bounds.x;
	}
	private float getYcoords(float y_as_percent) {
		return y_as_percent * bounds.height + bounds.y;
	}
	
	/// <summary>
	/// Builds the whole screen inside bounds: background, column headers, the upgrade grid and the
	/// balance label. Needs bounds set and Awake run first.
	/// </summary>
	private void Setup() {
		BoxWithText.boxes.Clear(); // boxes of a screen from an earlier level load are gone
		if (doneButton == null) {
            // Placed one-twelfth of the screen height in from the right and bottom edges of the
            // bounds.
            doneButton = MTSButton.CreateMenuButton(new Vector2(bounds.x + bounds.width - Camera.main.pixelHeight / 12, bounds.y + Camera.main.pixelHeight / 12), "DONE", (a) => { CloseRepairScreen(); });
		}

		Color separator_colour = Color.black;
		separator_colour.a = 0.8f;
		// A single two-point line as thick as the bounds are tall, run horizontally through their
		// vertical middle, so it covers the whole rectangle in 80%-opaque black.
		background = new VectorLine("Background", new Vector2[2], separator_colour, null, this.bounds.height);
		background.points2[0] = new Vector2(getXcoords(0), getYcoords(0.5f));
		background.points2[1] = new Vector2(getXcoords(1), getYcoords(0.5f));
		// Shifted slightly along z, separating its depth from the borders and labels.
		background.vectorObject.transform.position += new Vector3(0, 0, 0.00005f);
		background.Draw();

		// For bounds 900×600 each column is 300 wide and the header 30 tall; OFFENSIVE's four
		// sub-columns are 75 wide and its six rows (600-30)/6 = 95 tall.
		int column_index = 0;
		float column_percentage = 1f / columns.Length;
		float col_width = bounds.width * column_percentage;
		float header_height = bounds.height * 0.05f;
		foreach (Column column in columns) {
			// Header spans the top 5% of the bounds: its corner is at fraction 0.95 and its
			// negative height reaches up to the top edge.
			BoxWithText header = new BoxWithText(column.name, getXcoords(column_index * column_percentage), getYcoords(0.95f), col_width, -header_height, BoxWithText.DottedBorder.NONE);
			header.textColour = Color.magenta;

			float subc_percentage = column_percentage / column.sub_columns;
			float subcol_width = col_width / column.sub_columns;
			// Rows share the 95% below the header, so the fraction step times the height equals
			// subrow_height: 0.95/6 of 600 is 95.
			float subr_percentage = 0.95f / column.sub_rows;
			float subrow_height = (bounds.height - header_height) / column.sub_rows;

			// Row 0 is at the bottom of the bounds, so r == 5 is the row directly under the
			// header; cells without a matching case below stay empty.
			for (int r = 0; r != column.sub_rows; r++) {
				for (int c = 0; c != column.sub_columns; c++) {
					float x = column_index * column_percentage + (subc_percentage * c);
					float y = subr_percentage * r;

					if (column_index == 0) {
						if (c == 0) {
							if (r == 5) new AutoShot(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new SmartShot(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 1) {
							if (r == 5) new LowShotPower(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new MedShotPower(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new HighShotPower(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 2) {
							if (r == 5) new DualWide(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new DualMed(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new DualNarrow(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 3) {
							if (r == 5) new Missile(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new HeatSeek(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new Homing(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						} 
					} 
					if (column_index == 1) {
						if (c == 0) { 
							if (r == 5) new SpeedSlow(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new SpeedMed(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new SpeedMedPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 2) new SpeedHigh(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 1) new SpeedHighPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 1) {
							if (r == 5) new GeneralShield(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new FixedFrontShield(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new RotateShield(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						} 
					}
					if (column_index == 2) {
						if (c == 0) {
							if (r == 5) new StraightMove(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new CurvedMove(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new ThreatSensor(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 2) new ThreatSensorPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 1) {
							if (r == 5) new ShotLines(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new ShotLinesPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new EnemyPath(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 2) new EnemyPathPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						}
						if (c == 2) {
							if (r == 5) new EnemyShotLines(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 4) new EnemyShotLinesPerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 3) new EnemyFireTime(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
							if (r == 2) new EnemyFireTimePerm(getXcoords(x), getYcoords(y), subcol_width, -subrow_height);
						} 
					} 
				}
			}

			column_index ++;
		}

        // Centred on the bottom edge of the bounds, under the grid's bottom row.
        nanodustLabel = new VectorTextLabel(new Vector2(getXcoords(0.5f), getYcoords(0)), Color.white, 
			                            VectorTextLabel.FontSize.Medium, "NANODUST: " + subsystemStatus.nanodust, 
			                            VectorTextLabel.HorizAlign.Center, 
			                            VectorTextLabel.VertAlign.Bottom);

        // From here on every nanodust change rewrites the label through OnNanoDustChange.
        subsystemStatus.AddNanoDustObserver(this);
	}

    /// <summary>
    /// Only subscribed at the end of Setup, after nanodustLabel exists.
    /// </summary>
    public void OnNanoDustChange(float amount) {
        nanodustLabel.text = "NANODUST: " + amount;
    }

	/// <summary>
	/// Uses Input.mousePosition, whose origin is the bottom-left of the screen, matching the
	/// coordinates the boxes were built with; boxes are tested before the DONE button, so a box
	/// covering it takes the click.
	/// </summary>
	void OnGUI() {
		if (!repairScreenOpen) return;

		Event e = Event.current;

		if (e.isMouse && e.type == EventType.MouseDown) {
			BoxWithText boxHit = BoxWithText.clickOn(Input.mousePosition.x, Input.mousePosition.y);
			if (boxHit != null) {
				e.Use();
			}
			else if (doneButton.isHit(Input.mousePosition))
			{
				doneButton.handleClick();
				e.Use();
			}
		}
        // While the screen is open, the A key writes the current subsystemStatus through its Save
        // method.
        if (e.isKey && e.type == EventType.KeyDown && e.keyCode == KeyCode.A) {
            Debug.Log("Saving.............");
            subsystemStatus.Save();
            e.Use();
        }
	}

	//* * * * * *      API      * * * * * *
	public void OpenRepairScreen(Rect bounds, RepairsComplete repairsCompleteDelegate) {
		// Layout is built only on the first call, so bounds passed later are ignored; the
		// completion delegate is replaced every time.
		if (background == null) {
			this.bounds = bounds;
			Setup();
		}
		this.repairsCompleteDelegate = repairsCompleteDelegate;

		repairScreenOpen = true;
        nanodustLabel.Show();
		BoxWithText.ShowAll();
		background.active = true;
		doneButton.Show();
	}

	/// <summary>
	/// Requires an earlier OpenRepairScreen, which creates the label, background and button hidden
	/// here; the delegate runs after the boxes are hidden but before the background and DONE button
	/// are.
	/// </summary>
	public void CloseRepairScreen() {
		repairScreenOpen = false;
        nanodustLabel.Hide();
		BoxWithText.HideAll();

		if (repairsCompleteDelegate != null) repairsCompleteDelegate();
		
		background.active = false;
		doneButton.Hide();
	}
	#endregion
}
