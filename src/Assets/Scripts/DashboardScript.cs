/*
 * Drives the cockpit dashboard: it drains a shared nanodust pool to heal damaged hull sections or
 * feed fabrication, and routes power to the gun and shield buddies through a draggable power knob.
 * Hull state lives in the static ShipThrust.gamestate as two per-side ShipDamage arrays, which
 * SetupOutline fills before anything else reads them. The knob's height splits those sections into
 * a gun half below it and a shield half above it. The worst damage in each half becomes a modifier
 * that sets battery recharge speed and the speed of the power-flow animations. Three speech
 * bubbles and a settings menu let the repair coroutine's choices show on screen and be tuned by
 * the player.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// @brief Controls the in-game ship dashboard HUD display. 
/// That's the UI the player can click all the buttons on.
/// It's centered at the left of the cockpit.
public class DashboardScript : MonoBehaviour
{
    /// <summary>
    /// Created in SetupPowerDrag; PowerButtonTextCycle keeps running only while this is non-null.
    /// </summary>
    [HideInInspector]
    public MTSButton powerDragButton;

    /// <summary>
    /// Supplies the ship state and the gunPower/shieldPower batteries this dashboard drains and
    /// recharges.
    /// </summary>
    private ShipThrust ship;
    private TextBubble gunBubble;
    private TextBubble shieldBubble;
    /// <summary>
    /// Looked up with GetComponents on RepairBuddy, so the index order follows the component order
    /// on that object.
    /// </summary>
    private TextBubble[] repairBubbles;            // First one is repair, second is nanodust remaining
    /// <summary>
    /// Animated power lines whose y follows the knob and whose clip and speed follow the damage
    /// modifiers.
    /// </summary>
    private Transform power_to_gun;
    private Transform power_to_shield;
    public GameObject repairBuddy;
    private GameObject anchorTopLeft;
    private GameObject anchorBottomLeft;
    private tk2dSpriteAnimator gunBuddyLights;
    private tk2dSpriteAnimator shieldBuddyLights;

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public float dashboardHeightRatio = 0.86f; ///< percentage of vertical space to use.
    public float dashboardWidthRatio = 0.10f; ///< percentage of horizontal space to use.
    /// <summary>
    /// Count per side; indices below half belong to the gun section and the rest to the shield
    /// section.
    /// </summary>
    private int numDamageLocations = 6; ///< Number of locations on the side of the ship for damage.
    private Camera cam;
    private VectorTextLabel tooltip;
    /// <summary>
    /// Frame of the last tooltip show, so an "out" event in that same frame does not hide it again.
    /// </summary>
    private int shown_on_frame;

    // To help ignore spurious say events from same source.
    private string lastGunSay;
    private string lastGhostSay;
    private string lastShieldSay;
    private string lastRepairSay;

    /// <summary>
    /// 1 means no damage on the gun's side of the knob; it scales the recharge rate and the flow
    /// animation speed.
    /// </summary>
    private float gunPowerDamageModifier = 1f;
    private float shieldPowerDamageModifier = 1f;

    /// <summary>
    /// Local-space units per second; travel time is distance divided by this.
    /// </summary>
    public float repairMovePixelsPerSecond = 2f;
    /// <summary>
    /// Health restored and nanodust spent per second while repairing.
    /// </summary>
    public float repairAmount = 0.25f;

    /// <summary>
    /// Every lookup here uses a fixed scene or child name, so renaming any of these objects breaks
    /// the dashboard at startup.
    /// </summary>
    private void Awake()
    {
        ship = GameObject.Find("Ship").GetComponent("ShipThrust") as ShipThrust;
        anchorTopLeft = GameObject.Find("AnchorTopLeft");
        anchorBottomLeft = GameObject.Find("AnchorBottomLeft");
        gunBubble = transform.FindChild("GunBuddy").GetComponent<TextBubble>();
        shieldBubble = transform.FindChild("ShieldBuddy").GetComponent<TextBubble>();
        repairBubbles = transform.FindChild("RepairBuddy").GetComponents<TextBubble>();
        power_to_gun = transform.FindChild("PowerToGun");
        power_to_shield = transform.FindChild("PowerToShield");
        repairBuddy = transform.FindChild("RepairBuddy").gameObject;
        gunBuddyLights = transform.FindChild("GunBuddy").FindChild("LightLevel").GetComponent<tk2dSpriteAnimator>();
        shieldBuddyLights = transform.FindChild("ShieldBuddy").FindChild("LightLevel").GetComponent<tk2dSpriteAnimator>();
    }

    /// @brief Called by Unity Engine
    /// Main entry point for this script after awake.
    public void Start()
    {
        // Cached first because CreateClipMask and SetupPowerDrag both convert through it.
        cam = Camera.main;

        CreateClipMask();
        // Must come before SetupOutline, which calls UpdatePowerFlow and so reads
        // powerDragButton.screen_position.
        SetupPowerDrag();
        SetupOutline();
        // Keeps the "DUST:" readout in step with every change the game state reports.
        ShipThrust.gamestate.nanodust_observers.Add(DustLevel);
        // Runs after SetupOutline so the damage arrays it scans already exist.
        StartCoroutine(RepairAI());
        StartCoroutine(AnimateBuddies());
    }

    /// @brief Called by Unity Engine
    /// Standard front-end to monobehavior logic.
    public void FixedUpdate()
    {
        // Batteries recharge only while flying; in FixedUpdate, Time.deltaTime returns the fixed
        // step.
        if (ship.getShipState() == ShipState.Moving)
        {
            ReplenishBatteryPower(Time.deltaTime);
        }
    }

    /// <summary>
    /// Adds up to one third of a battery per second, scaled by the damage modifier. For example, a
    /// gun modifier of 0.5 gives 1/6 per second, so an empty gun battery fills in 6 seconds.
    /// </summary>
    private void ReplenishBatteryPower(float deltaTime)
    {
        float max_recharge_per_second = 1f;

        float gunRecharge = max_recharge_per_second * gunPowerDamageModifier / 3f;
        float shieldRecharge = max_recharge_per_second * shieldPowerDamageModifier / 3f;

        float originalGunPower = ship.gunPower;
        float originalShieldPower = ship.shieldPower;

        // If the property setter signals a cap with this exception, the overflow is dropped, and
        // the separate try blocks let the shield still recharge when the gun is capped.
        try
        {
            if (ship.gunPower < 1f)
            {
                ship.gunPower += gunRecharge * deltaTime;
            }
        }
        catch (ShipThrust.GunPowerCappedException)
        {

        }

        try
        {
            if (ship.shieldPower < 1f)
            {
                ship.shieldPower += shieldRecharge * deltaTime;
            }
        }
        catch (ShipThrust.ShieldPowerCappedException)
        {

        }
    }

    /// @brief Show the power outputs of the dashboard and buttons.
    /// This is tied to HUD / render routines.
    public void UpdateLightLevels()
    {
        // Clamped to 0–1 so the frame index stays in the seven frames 0 to 6. For example, 0.42 ×
        // 6 = 2.52, which rounds to frame 3.
        float gunCappedPower = Mathf.Min(1f, Mathf.Max(0f, ship.gunPower));
        float shieldCappedPower = Mathf.Min(1f, Mathf.Max(0f, ship.shieldPower));

        gunBuddyLights.SetFrame(Mathf.RoundToInt(gunCappedPower * 6));
        shieldBuddyLights.SetFrame(Mathf.RoundToInt(shieldCappedPower * 6));
    }

    /// <summary>
    /// Runs for the ship's whole life and picks one of three jobs per pass: repair a section, move
    /// 0.1 nanodust to fabrication, or go back to the station at local y 0 and idle for half a
    /// second.
    /// </summary>
    public System.Collections.IEnumerator RepairAI()
    {
        tk2dSpriteAnimator anim = repairBuddy.GetComponent<tk2dSpriteAnimator>();
        Transform repair_t = repairBuddy.transform;

        while (ship.getShipState() != ShipState.Dead)
        {
            bool do_repairs = false;
            bool do_fab = false;
            ShipDamage repair_section = GetNextRepairSection();

            if (repair_section != null)
            {
                do_repairs = true;
            }

            // Fabrication needs at least one 0.1 batch of dust, a fabrication need at LOW
            // priority, and the buddy sitting exactly at its station height.
            if (ShipThrust.gamestate.nanodust > 0.1f && ship.inventory.DustRequired(FabGeneric.FabricationPriority.LOW))
            {
                if (repair_t.localPosition.y == 0f)
                {
                    do_fab = true;
                }
            }

            // When this toggle is on and nothing is damaged, the fab-over-damage toggles are
            // skipped. Otherwise they are checked in order HIGH, MEDIUM, LOW, and any one that
            // matches a pending need makes fabrication win over repair.
            if (ShipThrust.gamestate.repair_damage_over_fab && repair_section == null)
            {
                do_repairs = false;
            }
            else if (do_fab)
            {
                if (ShipThrust.gamestate.repair_high_fab_over_damage &&
                    ship.inventory.DustRequired(FabGeneric.FabricationPriority.HIGH))
                {
                    do_repairs = false;
                }
                else if (ShipThrust.gamestate.repair_med_fab_over_damage &&
                         ship.inventory.DustRequired(FabGeneric.FabricationPriority.MEDIUM))
                {
                    do_repairs = false;
                }
                else if (ShipThrust.gamestate.repair_low_fab_over_damage &&
                         ship.inventory.DustRequired(FabGeneric.FabricationPriority.LOW))
                {
                    do_repairs = false;
                }
            }

            if (do_repairs)
            {
                anim.Play("RepairIdle");

                // Lay on top of the damaged section
                Vector3 start = repair_t.localPosition;
                Vector3 end = start;
                end.y = repair_section.sprite.transform.localPosition.y;
                // For example, a section 0.8 units away at 2 units per second gives a 0.4-second
                // move, and the coroutine waits out the same time.
                float time = Vector2.Distance(start, end) / repairMovePixelsPerSecond;
                iTween.MoveTo(repairBuddy, iTween.Hash("position", end, "islocal", true, "time", time));

                yield return new WaitForSeconds(time);

                // If dust ran out during the move, the buddy stays on the section without healing
                // and the loop chooses again.
                if (ShipThrust.gamestate.nanodust > 0)
                {
                    // Heal it over time.
                    anim.Play("Repair");
                    Vector3 current_local_pos = repair_t.localPosition;
                    float orig_x = current_local_pos.x;
                    // Each fixed step moves repairAmount × step from the dust pool into health. At
                    // 0.25 per second, a section at 0.5 health costs 0.5 dust and 2 seconds to
                    // reach full.
                    while (repair_section.health < 1 && ShipThrust.gamestate.nanodust > 0)
                    {
                        ShipThrust.gamestate.nanodust -= repairAmount * Time.fixedDeltaTime;
                        repair_section.health += repairAmount * Time.fixedDeltaTime;

                        // Small random sideways jitter around the starting x while the repair
                        // runs.
                        current_local_pos.x = orig_x + Random.Range(-0.01f, 0.01f);
                        repair_t.localPosition = current_local_pos;

                        yield return new WaitForFixedUpdate();
                    }
                
                    // Health changed, so the gun and shield modifiers and flow animations are
                    // refreshed.
                    UpdatePowerFlow();
                
                    current_local_pos.x = orig_x;
                    repair_t.localPosition = current_local_pos;
                    anim.Play("RepairEnd");

                    // Waits for the RepairEnd clip to finish before the next decision can start a
                    // different clip.
                    while (anim.Playing)
                    {
                        yield return new WaitForFixedUpdate();
                    }

                    if (ShipThrust.gamestate.nanodust <= 0)
                    {
                        RepairSay("OUT OF NANODUST! WE NEED MORE FOR REPAIR!");
                    }
                }
            }
            else if (do_fab)
            {
                anim.Play("Fabricate");

                // Take nanodust from ship and send it to inventory for fabrication pool
                ShipThrust.gamestate.nanodust -= 0.1f;
                ship.inventory.SendDust(0.1f);
                yield return new WaitForSeconds(0.1f);

                if (ShipThrust.gamestate.nanodust < 0.1f)
                {
                    RepairSay("OUT OF NANODUST! WE NEED MORE FOR FABRICATION!");
                }
            }
            else
            {
                // Return back to station.
                if (repair_t.position.y != 0)
                {
                    Vector3 start = repair_t.localPosition;
                    Vector3 end = start;
                    end.y = 0f;
                    float time = Vector2.Distance(start, end) / repairMovePixelsPerSecond;
                    iTween.MoveTo(repairBuddy, iTween.Hash("position", end, "islocal", true, "time", time));

                    yield return new WaitForSeconds(time);

                    // Snaps y to exactly 0 after the tween, because the fabrication check compares
                    // localPosition.y with 0f for equality.
                    repair_t.localPosition = new Vector3(repair_t.localPosition.x, 0f, repair_t.localPosition.z);
                }

                anim.Play("RepairIdle");
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    /// <summary>
    /// Chooses the next section by the first policy flag that is set: closest, most damaged, gun
    /// half, then shield half. The gun-half and shield-half policies fall back to the default scan
    /// when their half has no damage.
    /// </summary>
    private ShipDamage GetNextRepairSection()
    {
        if (ShipThrust.gamestate.repair_closest_damage)
        {
            ShipDamage ret_val = null;
            // Only a starting value; the first damaged section is always taken through the ret_val
            // == null test.
            float min_distance = 10000f;

            for (int i = 0; i < numDamageLocations; ++i)
            {
                float distance = Vector2.Distance(repairBuddy.transform.position, ShipThrust.gamestate.leftDamage[i].position);
				
                if (ShipThrust.gamestate.leftDamage[i].health < 1.0f)
                {
                    if (ret_val == null || distance < min_distance)
                    {
                        min_distance = distance;
                        ret_val = ShipThrust.gamestate.leftDamage[i];
                    }
                }

                distance = Vector2.Distance(repairBuddy.transform.position, ShipThrust.gamestate.rightDamage[i].position);
                if (ShipThrust.gamestate.rightDamage[i].health < 1.0f)
                {
                    if (ret_val == null || distance < min_distance)
                    {
                        min_distance = distance;
                        ret_val = ShipThrust.gamestate.rightDamage[i];
                    }
                }
            }

            // Returns null when every section is at full health, without reaching the default
            // scan.
            return ret_val;
        }
        else if (ShipThrust.gamestate.repair_most_damage)
        {
            ShipDamage ret_val = null;

            for (int i = 0; i < numDamageLocations; ++i)
            {
                if (ShipThrust.gamestate.leftDamage[i].health < 1.0f)
                {
                    // Lower health wins, so the most damaged section is returned; on equal health
                    // the section seen first is kept.
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.leftDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.leftDamage[i];
                    }
                }

                if (ShipThrust.gamestate.rightDamage[i].health < 1.0f)
                {
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.rightDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.rightDamage[i];
                    }
                }
            }

            return ret_val;
        }
        else if (ShipThrust.gamestate.repair_gun_damage)
        {
            ShipDamage ret_val = null;

            // With 6 locations this covers indices 0–2 on both sides, the rows SetupOutline places
            // lowest.
            for (int i = 0; i < numDamageLocations / 2; ++i)
            {
                if (ShipThrust.gamestate.leftDamage[i].health < 1.0f)
                {
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.leftDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.leftDamage[i];
                    }
                }

                if (ShipThrust.gamestate.rightDamage[i].health < 1.0f)
                {
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.rightDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.rightDamage[i];
                    }
                }
            }

            if (ret_val != null)
            {
                return ret_val;
            }
        }
        else if (ShipThrust.gamestate.repair_shield_damage)
        {
            ShipDamage ret_val = null;

            // With 6 locations this covers indices 3–5 on both sides.
            for (int i = (numDamageLocations / 2); i < numDamageLocations; ++i)
            {
                if (ShipThrust.gamestate.leftDamage[i].health < 1.0f)
                {
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.leftDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.leftDamage[i];
                    }
                }

                if (ShipThrust.gamestate.rightDamage[i].health < 1.0f)
                {
                    if (ret_val == null || ret_val.health > ShipThrust.gamestate.rightDamage[i].health)
                    {
                        ret_val = ShipThrust.gamestate.rightDamage[i];
                    }
                }
            }

            if (ret_val != null)
            {
                return ret_val;
            }
        }

        // Default policy is just the first thing in either the left or right array.
        for (int i = 0; i < numDamageLocations; ++i)
        {
            // Checks left before right at each index, so left section i is chosen ahead of right
            // section i.
            if (ShipThrust.gamestate.leftDamage[i].health < 1.0f)
            {
                return ShipThrust.gamestate.leftDamage[i];
            }

            if (ShipThrust.gamestate.rightDamage[i].health < 1.0f)
            {
                return ShipThrust.gamestate.rightDamage[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Animators do not advance while Time.timeScale is 0, so this steps those tagged
    /// animate_while_paused by real elapsed time instead.
    /// </summary>
    public System.Collections.IEnumerator AnimateBuddies()
    {
        float lastTime = Time.realtimeSinceStartup;
        tk2dSpriteAnimator[] anims = GetComponentsInChildren<tk2dSpriteAnimator>();

        while (true)
        {
            if (Time.timeScale == 0.0f)
            {
                float delta = Time.realtimeSinceStartup - lastTime;

                foreach (tk2dSpriteAnimator a in anims)
                {
                    if (a.CompareTag("animate_while_paused"))
                    {
                        a.UpdateAnimation(delta);
                    }
                }
            }
            // Updated every frame, paused or not, so each manual step covers only the time since
            // the previous frame.
            lastTime = Time.realtimeSinceStartup;

            yield return 0;
        }
    }

    /// @brief Applies incoming damage to the shields first and then to the hull sections.
    public void TakeDamage(float damage)
    {
        // The shield battery takes the hit first; a ShieldPowerCappedException means it could not
        // absorb everything, and its remainder is what reaches the hull.
        try
        {
            ship.shieldPower -= damage;
            ShieldSay("Damage fully absorbed by shields.");

            if (ship.gunPower < 0.5f)
            {
                GunSay("Send some of that power my way!");
            }

            // Fully absorbed damage becomes zero, so the hull loop below does not run.
            damage = 0;
        }
        catch (ShipThrust.ShieldPowerCappedException e)
        {
            damage = Mathf.Abs(e._remainder);
            ShieldSay("Failed to absorb fully! Damage to superstructure!");

            if (ShipThrust.gamestate.GetHealth() < 1.0f)
            {
                RepairSay("I'm already busy!");
            }
            else
            {
                RepairSay("On it.");
            }
        }

        // Scaled by the section count per side. For example, a 0.1 overflow with 6 sections
        // becomes 0.6 health to spread across the hull.
        damage *= ShipThrust.gamestate.rightDamage.Length;

        // Stops when the damage is used up or the game state reports no health left.
        while (damage > 0 && ShipThrust.gamestate.GetHealth() > 0)
        {
            // Pick a random side and then random location and apply the damage.
            ShipDamage d;
            if (Random.Range(0, 2) == 0)
            {
                d = ShipThrust.gamestate.rightDamage[Random.Range(0, numDamageLocations)];
            }
            else
            {
                d = ShipThrust.gamestate.leftDamage[Random.Range(0, numDamageLocations)];
            }

            // Randomize just how hard each location is hit.
            float delta = Mathf.Min(d.health, damage) * Random.Range(0.1f, 1.0f);
            d.health -= delta;
            damage -= delta;
        }

        // Refreshes the modifiers, because new damage can lower gun or shield power flow.
        UpdatePowerFlow();
    }

    /// @brief Create a rectangle that extends 200 pixels beyond the screen on every side so UI elements don't go off screen.
    /// The reason we want to clip them is because I don't want to have to position things exactly in the game.
    private void CreateClipMask()
    {
        // The border line is 400 pixels wide and centred 200 pixels outside each screen edge. Its
        // inner edge therefore lies on the screen border, and it covers a 400-pixel band beyond
        // it.
        float shift = 200f;

        VectorLine clipper = new VectorLine(
            "Clipper",
            new Vector2[] {
			cam.ViewportToScreenPoint( new Vector3(0f, 0f, 0f)) + new Vector3(-shift, -shift),
			cam.ViewportToScreenPoint(new Vector3(0f, 1f, 0f)) + new Vector3(-shift, shift),
			cam.ViewportToScreenPoint(new Vector3(1f, 1f, 0f)) + new Vector3(shift, shift),
			cam.ViewportToScreenPoint(new Vector3(1f, 0f, 0f)) + new Vector3(shift, -shift),
			cam.ViewportToScreenPoint(new Vector3(0f, 0f, 0f)) + new Vector3(-shift, -shift)
            },
			Color.black,
			(Material)null,
			shift * 2.0f,
			LineType.Continuous
        );
        // High depth draws this mask over other vector lines.
        clipper.depth = 100;
        clipper.Draw();
    }

    private void SetupPowerDrag()
    {
        powerDragButton = MTSButton.CreatePowerDragButton(cam.WorldToScreenPoint(GameObject.Find("PowerKnob").transform.position), PowerButtonDraggedDelegate);

        StartCoroutine(PowerButtonTextCycle());
    }

    /// <summary>
    /// Uses real time so the hint keeps cycling while paused. Over a 6-second cycle each of the
    /// four texts shows for 1.5 seconds; at 10 s, 10/6 mod 1 ≈ 0.67 selects the third text.
    /// </summary>
    private System.Collections.IEnumerator PowerButtonTextCycle()
    {
        while (powerDragButton != null)
        {
            if (ship.getShipState() == ShipState.Paused)
            {
                float mod_time = (Time.realtimeSinceStartup / 6.0f) % 1.0f;

                if (mod_time < 0.25f)
                {
                    powerDragButton.text = " POWER CORE\n\n   SCROLL  \n   WHEEL  \n";
                }
                else if (mod_time < 0.5f)
                {
                    powerDragButton.text = " POWER CORE\n\n     OR    \n    DRAG  \n";
                }
                else if (mod_time < 0.75f)
                {
                    powerDragButton.text = " POWER CORE\n\n   UP FOR  \n   SHIELD \n   BUDDY";
                }
                else if (mod_time < 1.0f)
                {
                    powerDragButton.text = " POWER CORE\n\n  DOWN FOR \n    GUN   \n   BUDDY";
                }
            }

            yield return null;
        }
    }

    public GridMenuLayout FabricationMenu()
    {
        // One handler is shared by every menu button and creates the tooltip label on first hover.
        OnOverOutDelegate overOut = delegate(MTSButton button, bool over)
        {
            // This is going to be used for all of the overouts so lazy load it.
            if (tooltip == null)
            {
                tooltip = new VectorTextLabel(
					cam.WorldToScreenPoint(GameObject.Find("AnchorCenterRight").transform.position),
					ship.theme.ui_tutorialTextColour,
					VectorTextLabel.FontSize.Medium,
					"none",
					VectorTextLabel.HorizAlign.Right,
					VectorTextLabel.VertAlign.Top,
					2);
            }

            if (over)
            {
                tooltip.Show();
                tooltip.text = "Adjust damage handling and fabrication\nAI for Repair Buddy. Tune to your style  \nof combat.";
                shown_on_frame = Time.frameCount;
            }
            else if (shown_on_frame != Time.frameCount)
            {
                tooltip.Hide();
            }
        };

        GridMenuLayout menu = MenuLayout.CreateMenu<GridMenuLayout>();
        menu.align = GridMenuLayout.Align.LEFT;
        menu.SetPosition(cam.ViewportToWorldPoint(new Vector3(0.15f, 0.8f)));

        Dictionary<IntPoint, MTSButton> buttons = new Dictionary<IntPoint, MTSButton>();

        // Row 1 holds the repair-target policies read by GetNextRepairSection; row 0 holds the
        // fab-versus-damage toggles read by RepairAI.
        buttons.Add(new IntPoint(0, 1), MTSButton.CreateGridButton("CLOSEST\nDAMAGE\nFIRST",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_closest_damage = !ShipThrust.gamestate.repair_closest_damage;
            },
            ref ShipThrust.gamestate._repair_closest_damage));

        buttons.Add(new IntPoint(1, 1), MTSButton.CreateGridButton("GUN\nDAMAGE\nFIRST",
            delegate(MTSButton button)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_gun_damage = !ShipThrust.gamestate.repair_gun_damage;
            },
            ref ShipThrust.gamestate._repair_gun_damage));

        buttons.Add(new IntPoint(2, 1), MTSButton.CreateGridButton("SHIELD\nDAMAGE\nFIRST",
            delegate(MTSButton button)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_shield_damage = !ShipThrust.gamestate.repair_shield_damage;
            },
            ref ShipThrust.gamestate._repair_shield_damage));

        buttons.Add(new IntPoint(3, 1), MTSButton.CreateGridButton("MOST\nDAMAGE\nFIRST",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_most_damage = !ShipThrust.gamestate.repair_most_damage;
            },
            ref ShipThrust.gamestate._repair_most_damage));

        buttons.Add(new IntPoint(0, 0), MTSButton.CreateGridButton("DAMAGE\nBEFORE\nFAB",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_damage_over_fab = !ShipThrust.gamestate.repair_damage_over_fab;
            },
            ref ShipThrust.gamestate._repair_damage_over_fab));

        buttons.Add(new IntPoint(1, 0), MTSButton.CreateGridButton("HIGH\nFAB BEFORE\nDAMAGE",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_high_fab_over_damage = !ShipThrust.gamestate.repair_high_fab_over_damage;
            },
            ref ShipThrust.gamestate._repair_high_fab_over_damage));

        buttons.Add(new IntPoint(2, 0), MTSButton.CreateGridButton("MED+\nFAB BEFORE\nDAMAGE",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_med_fab_over_damage = !ShipThrust.gamestate.repair_med_fab_over_damage;
            },
            ref ShipThrust.gamestate._repair_med_fab_over_damage));

        buttons.Add(new IntPoint(3, 0), MTSButton.CreateGridButton("LOW+\nFAB BEFORE\nDAMAGE",
            delegate(MTSButton a)
            {
                MTSSoundManager.instance.UIButtonPressed();
                ShipThrust.gamestate.repair_low_fab_over_damage = !ShipThrust.gamestate.repair_low_fab_over_damage;
            },
            ref ShipThrust.gamestate._repair_low_fab_over_damage));

        foreach (MTSButton button in buttons.Values)
        {
            button.onOverOutDelegate = overOut;
        }

        menu.SetButtons(buttons);

        return menu;
    }

    /// <summary>
    /// Allows only vertical movement and clamps the knob to 10%–90% of screen height, for example
    /// 108–972 pixels on a 1080-pixel screen. The power lines then move to the knob's height and
    /// the flow is recomputed.
    /// </summary>
    private void PowerButtonDraggedDelegate(MTSButton button, Vector2 delta)
    {
        delta.x = 0;
        powerDragButton.SetDeltaPosition(delta);

        float top_of_power_range = cam.ViewportToScreenPoint(new Vector3(0, 0.9f, 0)).y;
        float bottom_of_power_range = cam.ViewportToScreenPoint(new Vector3(0, 0.1f, 0)).y;

        // the power button should only go between (0, 0.1) and (0, 0.9) screen percentages.
        if (powerDragButton.screen_position.y < bottom_of_power_range)
        {
            powerDragButton.SetDeltaPosition(new Vector2(0.0f, bottom_of_power_range - powerDragButton.screen_position.y));
        }

        if (powerDragButton.screen_position.y > top_of_power_range)
        {
            powerDragButton.SetDeltaPosition(new Vector2(0.0f, top_of_power_range - powerDragButton.screen_position.y));
        }

        CalculatePowerDamageModifiers();

        // Set the input line to the middle of wherever the button is.
        Vector3 new_pos = Camera.main.ScreenToWorldPoint(powerDragButton.screen_position);
        new_pos.z = power_to_gun.position.z;
        new_pos.x = power_to_gun.position.x;
        power_to_gun.position = new_pos;

        new_pos.z = power_to_shield.position.z;
        new_pos.x = power_to_shield.position.x;
        power_to_shield.position = new_pos;

        UpdatePowerFlow();
    }

    /// @brief Scrub over and set up where the damage sections go in order to make sure
    /// that the game state has damage sections to work off of.
    private void SetupOutline()
    {
        if (ShipThrust.gamestate.leftDamage == null)
            ShipThrust.gamestate.leftDamage = new ShipDamage[numDamageLocations];

        if (ShipThrust.gamestate.rightDamage == null)
            ShipThrust.gamestate.rightDamage = new ShipDamage[numDamageLocations];

        //Is a series of hacks to build the damage part of the hud.
        Transform anchor = transform.FindChild("DamageTemplate");
        Vector3 v = anchor.position;

        for (int i = 0; i < numDamageLocations; ++i)
        {
            v.y += 1.6f / numDamageLocations;

            if (ShipThrust.gamestate.leftDamage[i] == null)
            {
                ShipThrust.gamestate.leftDamage[i] = new ShipDamage(anchor, ShipDamage.Side.Left, v, transform);
                ShipThrust.gamestate.leftDamage[i].health = 0.5f;
            }
            else
            {
                ShipThrust.gamestate.leftDamage[i].InitSprite(anchor, v, transform);
            }

            if (ShipThrust.gamestate.rightDamage[i] == null)
            {
                ShipThrust.gamestate.rightDamage[i] = new ShipDamage(anchor, ShipDamage.Side.Right, v, transform);
                ShipThrust.gamestate.rightDamage[i].health = 0.5f;
            }
            else
            {
                ShipThrust.gamestate.rightDamage[i].InitSprite(anchor, v, transform);
            }
        }

        UpdatePowerFlow();
    }

    /// @brief Set the flow level from the gun or shield power modifies to the ship based
    /// on the current state of the ships systems.
    private void CalculatePowerDamageModifiers()
    {
        float aboveDamagePercent = 0f;
        float belowDamagePercent = 0f;

        // Find out if it's above the top and bottom lines.
        Vector3 button_world_pos = Camera.main.ScreenToWorldPoint(powerDragButton.screen_position);
        for (int i = 0; i < numDamageLocations; ++i)
        {
            // At exactly the knob's height, a left section counts as above, while a right section
            // counts as below through the <= test.
            if (ShipThrust.gamestate.leftDamage[i].sprite.transform.position.y >= button_world_pos.y)
            {
                aboveDamagePercent = Mathf.Max(aboveDamagePercent, ShipThrust.gamestate.leftDamage[i].damage);
            }
            else if (ShipThrust.gamestate.leftDamage[i].sprite.transform.position.y < button_world_pos.y)
            {
                belowDamagePercent = Mathf.Max(belowDamagePercent, ShipThrust.gamestate.leftDamage[i].damage);
            }

            if (ShipThrust.gamestate.rightDamage[i].sprite.transform.position.y > button_world_pos.y)
            {
                aboveDamagePercent = Mathf.Max(aboveDamagePercent, ShipThrust.gamestate.rightDamage[i].damage);
            }
            else if (ShipThrust.gamestate.rightDamage[i].sprite.transform.position.y <= button_world_pos.y)
            {
                belowDamagePercent = Mathf.Max(belowDamagePercent, ShipThrust.gamestate.rightDamage[i].damage);
            }
        }

        // Gun power is the (1.0 - the worst damage below the line)
        gunPowerDamageModifier = 1f - belowDamagePercent;

        shieldPowerDamageModifier = 1f - aboveDamagePercent;
    }

    /// <summary>
    /// Picks a High clip at a modifier of exactly 1, Low at 0.3 or less, and Medium between them. A
    /// clip is restarted only when it changes, so repeated calls do not reset the animation.
    /// </summary>
    private void UpdatePowerFlow()
    {
        CalculatePowerDamageModifiers();

        tk2dSpriteAnimator gun_anim = power_to_gun.GetComponent<tk2dSpriteAnimator>();
        tk2dSpriteAnimator shield_anim = power_to_shield.GetComponent<tk2dSpriteAnimator>();

        if (gunPowerDamageModifier == 1f)
        {
            if (gun_anim.CurrentClip.name != "PowerToHigh")
            {
                gun_anim.Stop();
                gun_anim.Play("PowerToHigh");
            }
        }
        else if (gunPowerDamageModifier <= 0.3f)
        {
            if (gun_anim.CurrentClip.name != "PowerToLow")
            {
                gun_anim.Stop();
                gun_anim.Play("PowerToLow");
            }
        }
        else
        {
            if (gun_anim.CurrentClip.name != "PowerToMed")
            {
                gun_anim.Stop();
                gun_anim.Play("PowerToMed");
            }
        }

        if (shieldPowerDamageModifier == 1f)
        {
            if (shield_anim.CurrentClip.name != "PowerToHigh")
            {
                shield_anim.Stop();
                shield_anim.Play("PowerToHigh");
            }
        }
        else if (shieldPowerDamageModifier <= 0.3f)
        {
            if (shield_anim.CurrentClip.name != "PowerToLow")
            {
                shield_anim.Stop();
                shield_anim.Play("PowerToLow");
            }
        }
        else
        {
            if (shield_anim.CurrentClip.name != "PowerToMed")
            {
                shield_anim.Stop();
                shield_anim.Play("PowerToMed");
            }
        }

        // Speed is 25 fps scaled by the modifier, with a floor of 5. For example, 0.6 gives 15 fps
        // and 0.1 gives 5 fps.
        gun_anim.ClipFps = Mathf.Max(5, Mathf.RoundToInt(25 * gunPowerDamageModifier));
        shield_anim.ClipFps = Mathf.Max(5, Mathf.RoundToInt(25 * shieldPowerDamageModifier));
    }

    public void GunSay(string text)
    {
        // Repeating the previous gun line is ignored, so a message raised on every hit appears
        // only once in a row.
        if (text == lastGunSay)
        {
            return;
        }

        gunBubble.Show();
        gunBubble.AddText(text);
        lastGunSay = text;
		Debug.Log("GUN SAY: " + text);
    }

    public void GhostSay(string text)
    {
        lastGhostSay = text;
        Debug.Log ("GHOST SAY: " + text);
    }

    /// <summary>
    /// Unlike GunSay, this shows every call, including repeats.
    /// </summary>
    public void ShieldSay(string text)
    {
        shieldBubble.Show();
        shieldBubble.AddText(text);
        lastShieldSay = text;
        Debug.Log("SHIELD SAY: " + text);
    }

    public void RepairSay(string text)
    {
        // Anchors the speech bubble on the side away from the buddy: top-left when it is in the
        // upper half of the view, bottom-left otherwise.
        if (Camera.main.WorldToViewportPoint(repairBuddy.transform.position).y > 0.5f)
        {
            repairBubbles[0].y_anchor_offset = -0.5f;
            repairBubbles[0].speechAnchor = anchorTopLeft;
            repairBubbles[0].v_align = VectorTextLabel.VertAlign.Top;
        }
        else
        {
            repairBubbles[0].y_anchor_offset = 0.65f;
            repairBubbles[0].speechAnchor = anchorBottomLeft;
            repairBubbles[0].v_align = VectorTextLabel.VertAlign.Bottom;
        }

        repairBubbles[0].Show();
        repairBubbles[0].AddText(text);
        lastRepairSay = text;
        Debug.Log("REPAIR SAY: " + text);
    }

    public void HideSpeechBubbles(bool clear_text = true)
    {
        // Passing false keeps the text so ShowSpeechBubbles can bring the same messages back.
        if (clear_text)
        {
            gunBubble.SetText(string.Empty);
            shieldBubble.SetText(string.Empty);
            repairBubbles[0].SetText(string.Empty);
        }

        gunBubble.Hide();
        shieldBubble.Hide();
        repairBubbles[0].Hide();
    }

    public void ShowSpeechBubbles()
    {
        gunBubble.Show();
        shieldBubble.Show();
        repairBubbles[0].Show();
    }

    public void DustLevel(float dust_level)
    {
        // Returns early when a dust update arrives before Awake has looked up the bubbles.
        if (repairBubbles == null)
        {
            return;
        }

        // For example, a dust level of 12.6 is shown as "DUST: 13".
        repairBubbles[1].SetText("DUST: " + Mathf.RoundToInt(dust_level));
    }

    /// <summary>
    /// Hides the bubbles but keeps their text, so showing them again restores what was said.
    /// </summary>
    void OnDisable()
    {
        HideSpeechBubbles(false);
    }

    /// <summary>
    /// Sets every section to full health and then refreshes the flow, so both modifiers return to
    /// 1.
    /// </summary>
    public void GodModeFullRepair()
    {
        for (int d = 0; d < numDamageLocations; ++d)
        {
            ShipThrust.gamestate.leftDamage[d].health = 1;
            ShipThrust.gamestate.rightDamage[d].health = 1;
        }

        UpdatePowerFlow();
    }
}
