/*
 * Defines the XML save data and the achievement counters. GameStates is the root written to a file
 * under the persistent data path. It holds the Achievements, an array of named checkpoint saves
 * tagged with a level, and a live GameState that is not written directly. Load reads the file, or
 * starts fresh when it is missing, copies the checkpoint named by checkpoint_name and level_name
 * into the live state, and resets the session score baseline. Save folds the session score into
 * the live state, snapshots it into the matching checkpoint, adds resource gains to the
 * checkpoints after it, and then writes the whole file.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Vectrosity;
using System.Collections.Generic;

/// <summary>
/// One inventory slot, stored as XML attributes, defaulting to type "nothing" with zero progress.
/// </summary>
[XmlType(TypeName="InventoryState")]
public class InventoryState
{
    [XmlAttribute()]
    public string type = "nothing";
    [XmlAttribute()]
    public float progress = 0;
    [XmlAttribute()]
    public FabGeneric.FabricationPriority priority;
}

/// <summary>
/// Lifetime counters whose setters show a message through textLabel when a counter crosses a
/// threshold upward. With no label set, counts still change but nothing is shown.
/// </summary>
[XmlType(TypeName="Achievements")]
public class Achievements
{
    Vector2 position = new Vector2();
    [XmlIgnore()]
    public VectorTextLabel textLabel;

    /// <summary>
    /// Say can only show anything after this has run. Each call builds a new large label with empty
    /// text.
    /// </summary>
    public void SetDisplay(Vector2 position, VectorTextLabel.HorizAlign h_align, VectorTextLabel.VertAlign v_align, Color colour) {
        this.position = position;
        textLabel = new VectorTextLabel(position, colour,VectorTextLabel.FontSize.Large,string.Empty,h_align,v_align,2);
    }

    public void Say(string text, string prefix="ACHIEVEMENT: ") {
        if (textLabel!=null) {
            textLabel.text = prefix+text;
            textLabel.Show();
        }
    }

    /// <summary>
    /// These flags are public fields, so XmlSerializer writes them as elements. Nothing in this
    /// class reads them.
    /// </summary>
    public bool tutorial_movement;
    public bool tutorial_movement_bend;
    public bool tutorial_end_turn;
    public bool tutorial_weapon_menu;
    public bool tutorial_power_balance;
    public bool tutorial_shield_buddy;
    public bool tutorial_gun_buddy;
    public bool tutorial_repair_buddy;
    public bool tutorial_damage;
    public bool tutorial_fabrication;
    public bool tutorial_repair_ai;
    public bool tutorial_firing_lines;
    public bool tutorial_predictive_path;
    public bool tutorial_gravity_weapons;
    public bool tutorial_nano_dust;

    /// <summary>
    /// XmlSerializer writes only public members, so these private fields reach the file through the
    /// public properties below. On load their setters run while textLabel is still null, so loading
    /// announces nothing.
    /// </summary>
    [XmlElement("bullets_fired")]
    int _bullets_fired = 0;
    [XmlElement("missiles_fired")]
    int _missiles_fired = 0;
    [XmlElement("gravity_fired")]
    int _gravity_fired = 0;
    [XmlElement("kills")]
    int _kills = 0;
    [XmlElement("bullets_fired_at_you")]
    int _bullets_fired_at_you = 0;
    [XmlElement("bricks_broken")]
    int _bricks_broken = 0;
    [XmlElement("damage")]
    float _damage = 0;
    [XmlElement("hit_by_bullets")]
    float _hit_by_bullets = 0;
    [XmlElement("bullets_dodged")]
    float _bullets_dodged = 0;
    [XmlElement("bullets_close_call")]
    float _bullets_close_call = 0;
    /// <summary>
    /// This flag is private and not saved, so the long-distance message can appear again after
    /// every load.
    /// </summary>
    bool flying_time_long_move = false;
    [XmlElement("filying_time")]
    float _flying_time = 0;
    [XmlElement("scraping")]
    int _scraping = 0;

    [XmlIgnore]
    int session_starting_score = 0;

    public int bullets_fired {
        get {
            return _bullets_fired;
        }
        set {
            // A message appears only when the old value is below the threshold and the new one is
            // at or above it. Later sets that stay above the threshold never repeat it.
            if (bullets_fired < 100 && value >= 100) { Say("TRIGGER HAPPY (100+ SHOTS FIRED)"); }
            _bullets_fired = value;
        }
    }
    public int missiles_fired {
        get {
            return _missiles_fired;
        }
        set {
            // Because this is an else-if chain, one jump across several thresholds shows only the
            // lowest. For example, going from 10 to 60 shows the first message only, and the 50
            // message is then lost because the old value is already at or above 50.
            if (missiles_fired < 20 && value >= 20) { Say("MISSILE COMMANDER 1 (20+ MISSILES FIRED)"); }
            else if (missiles_fired < 50 && value >= 50) { Say("MISSILE COMMANDER 2 (20+ MISSILES FIRED)"); }
            else if (missiles_fired < 100 && value >= 100) { Say("MISSILE COMMANDER 3 (100+ MISSILES FIRED)"); }
            _missiles_fired = value;
        }
    }
    public int gravity_fired {
        get {
            return _gravity_fired;
        }
        set {
            if (gravity_fired < 20 && value >= 20) { Say("TIME EARL (20+ GRAVITY USES)"); }
            else if (gravity_fired < 50 && value >= 50) { Say("TIME DUKE (20+ GRAVITY USES)"); }
            else if (gravity_fired < 100 && value >= 100) { Say("TIME LORD (100+ GRAVITY USES)"); }
            _gravity_fired = value;
        }
    }
    public int kills {
        get {
            return _kills;
        }
        set {
            if (kills < 5 && value >= 5) { Say("KILLBOT JUNIOR (5+ KILLS)"); }
            else if (kills < 50 && value >= 50) { Say("KILLBOT SENIOR (50+ KILLS)"); }
            else if (kills < 500 && value >= 500) { Say("KILLBOT ELDER (500+ KILLS)"); }
            _kills = value;
        }
    }
    public int bullets_fired_at_you {
        get {
            return _bullets_fired_at_you;
        }
        set {
            if (bullets_fired_at_you < 100 && value >= 100) { Say("DUCK SHOOT (100+ BULLETS FIRED AT YOU)"); }
            else if (bullets_fired_at_you < 500 && value >= 500) { Say("BIG DUCK SHOOT (500+ BULLETS FIRED AT YOU)"); }
            else if (bullets_fired_at_you < 1000 && value >= 1000) { Say("MEGA DUCK SHOOT (1000+ BULLETS FIRED AT YOU)"); }
            _bullets_fired_at_you = value;
        }
    }
    public int bricks_broken {
        get {
            return _bricks_broken;
        }
        set {
            // These are independent ifs, unlike the else-if chains. A jump from 5 to 25 shows both
            // messages in order.
            if (bricks_broken < 10 && value >= 10) { Say("BREAKOUT"); }
            if (bricks_broken < 20 && value >= 20) { Say("BRICK SHIP OUST"); }
            _bricks_broken = value;
        }
    }
    public float damage {
        get {
            return _damage;
        }
        set {
            // A jump from 0 to 60 shows all three messages, because each check is separate.
            if (damage < 5 && value >= 5) { Say("TAKING A BEATING 1 (5+ TOTAL DAMAGE)"); }
            if (damage < 20 && value >= 20) { Say("TAKING A BEATING 2 (20+ TOTAL DAMAGE)"); }
            if (damage < 50 && value >= 50) { Say("TAKING A BEATING 3 (50+ TOTAL DAMAGE)"); }
            _damage = value;
        }
    }
    public float hit_by_bullets {
        get {
            return _hit_by_bullets;
        }
        set {
            if (hit_by_bullets < 5 && value >= 5) { Say("SITTING DUCK 1 (HIT BY 5+ BULLETS)"); }
            else if (hit_by_bullets < 50 && value >= 50) { Say("SITTING DUCK 2 (HIT BY 50+ BULLETS)"); }
            else if (hit_by_bullets < 250 && value >= 250) { Say("SITTING DUCK 3 (HIT BY 250+ BULLETS)"); }
            _hit_by_bullets = value;
        }
    }
    public float bullets_dodged {
        get {
            return _bullets_dodged;
        }
        set {
            if (bullets_dodged < 50 && value >= 50) { Say("NOT EVEN THERE (NOT HIT BY 50+ BULLETS)"); }
            else if (bullets_dodged < 500 && value >= 500) { Say("NOT EVEN THERE (NOT HIT BY 500+ BULLETS)"); }
            else if (bullets_dodged < 1000 && value >= 1000) { Say("NOT EVEN THERE (NOT HIT BY 1000+ BULLETS)"); }
            _bullets_dodged = value;
        }
    }
    public float bullets_close_call {
        get {
            return _bullets_close_call;
        }
        set {
            // The same else-if rule applies across all six tiers. Going from 0 to 150 shows only
            // the 10+ message.
            if (bullets_close_call < 10 && value >= 10) { Say("CLEAN SHAVEN (10+ BULLET CLOSE CALLS)"); }
            else if (bullets_close_call < 100 && value >= 100) { Say("TOOTH SKIN (100+ BULLET CLOSE CALLS)"); }
            else if (bullets_close_call < 250 && value >= 250) { Say("LIKE A FOX (250+ BULLET CLOSE CALLS)"); }
            else if (bullets_close_call < 500 && value >= 500) { Say("MASTER DODGER (500+ BULLET CLOSE CALLS)"); }
            else if (bullets_close_call < 1000 && value >= 1000) { Say("UP CLOSE (1000+ BULLET CLOSE CALLS)"); }
            else if (bullets_close_call < 2000 && value >= 2000) { Say("SMELL THE ROSES (2000+ BULLET CLOSE CALLS)"); }
            _bullets_close_call = value;
        }
    }
    public float flying_time {
        get {
            return _flying_time;
        }
        set {
            // This fires once, when a single set raises the time by more than 5. For example,
            // going from 2 to 8 triggers it, while many small steps adding up to more than 5 never
            // do.
            if (value - flying_time > 5 && !flying_time_long_move) {
                flying_time_long_move = true;
                Say("LONG DISTANCE FLYER");
            }
            _flying_time = value;
        }
    }
    public int scraping {
        get {
            return _scraping;
        }
        set {
            if (scraping < 5 && value >= 5) { Say("SUNDAY DRIVER (5+ SCRAPES)"); }
            else if (scraping < 20 && value >= 20) { Say("BUMPER CAR (20+ SCRAPES)"); }
            else if (scraping < 50 && value >= 50) { Say("JUST PLAIN CARELESS (50+ SCRAPES)"); }
            _scraping = value;
        }
    }

    /// <summary>
    /// The score is damage×10 + dodged×100 + kills×1000, rounded. For example, 2.5 damage, 3 dodged
    /// and 1 kill give 25 + 300 + 1000 = 1325.
    /// </summary>
    int GetScore() {
        return Mathf.RoundToInt(damage*10f+bullets_dodged*100+kills*1000);
    }

    /// <summary>
    /// The result is measured from the baseline taken by ResetSessionScore. Load resets it, and
    /// Save adds it to the live score and then resets it, so each point is added once.
    /// </summary>
    public int GetSessionScore() {
        return GetScore()-session_starting_score;
    }

    public void ResetSessionScore() {
        session_starting_score = GetScore();
    }
}

/// <summary>
/// The per-run ship state kept in checkpoints. Only public, non-ignored members survive saving and
/// cloning.
/// </summary>
[XmlType(TypeName="GameState")]
[XmlInclude(typeof(ShipDamage))]
[XmlInclude(typeof(InventoryState))]
public class GameState
{
    /// <summary>
    /// Save fills this from the ship's inventory before snapshotting.
    /// </summary>
    public InventoryState[] inventory_state;
    [XmlElement("score")]
    public int   score = 0;

    /// <summary>
    /// This private field is saved through the nanodust property. A fresh state starts with 30.
    /// </summary>
    [XmlElement("nanodust")]
    float _nanodust = 30;

    /// <summary>
    /// Observers are not saved, so a loaded or cloned state starts with an empty list and does not
    /// notify earlier subscribers.
    /// </summary>
    [XmlIgnore]
    public List<System.Action<float>> nanodust_observers = new List<System.Action<float>>();

    public float nanodust {
        get {
            return _nanodust;
        }
        // The setter notifies every observer with the new value, even when the value has not
        // changed.
        set {
            _nanodust = value;
            nanodust_observers.ForEach(d=>d(_nanodust));
        }
    }

    public float shield_power = 0;
    public float gun_power = 0;
    public string description = "no description";
    public ShipDamage[] leftDamage;
    public ShipDamage[] rightDamage;

    /// <summary>
    /// The WatchedBool objects are not saved. The bool properties below are saved instead, and
    /// deserialization restores the flags through their setters. There are two groups of four
    /// options, with closest and damage_over_fab on by default.
    /// </summary>
    [XmlIgnore]
    public WatchedBool _repair_gun_damage = new WatchedBool(false);
    [XmlIgnore]
    public WatchedBool _repair_shield_damage = new WatchedBool(false);
    [XmlIgnore]
    public WatchedBool _repair_closest_damage = new WatchedBool(true);
    [XmlIgnore]
    public WatchedBool _repair_most_damage = new WatchedBool(false);
    [XmlIgnore]
    public WatchedBool _repair_damage_over_fab = new WatchedBool(true);
    [XmlIgnore]
    public WatchedBool _repair_high_fab_over_damage = new WatchedBool(false);
    [XmlIgnore]
    public WatchedBool _repair_med_fab_over_damage = new WatchedBool(false);
    [XmlIgnore]
    public WatchedBool _repair_low_fab_over_damage = new WatchedBool(false);

    public bool repair_gun_damage {
        get {
            return _repair_gun_damage.Value;
        }
        // Setting true clears the other three options in the target group. Setting false is
        // applied only while another option in the group is true, so these setters never leave the
        // group all false. For example, if closest is the only true option, setting it to false is
        // ignored.
        set {
            if (value) {
                _repair_shield_damage.Value = false;
                _repair_closest_damage.Value = false;
                _repair_most_damage.Value = false;
                _repair_gun_damage.Value = true;
            }
            else if (_repair_shield_damage.Value || _repair_closest_damage.Value || _repair_most_damage.Value) {
                _repair_gun_damage.Value = value;
            }
        }
    }

    public bool repair_shield_damage {
        get {
            return _repair_shield_damage.Value;
        }
        set {
            if (value) {
                _repair_gun_damage.Value = false;
                _repair_closest_damage.Value = false;
                _repair_most_damage.Value = false;
                _repair_shield_damage.Value = true;
            }
            else if (_repair_gun_damage.Value || _repair_closest_damage.Value || _repair_most_damage.Value) {
                _repair_shield_damage.Value = value;
            }
        }
    }

    public bool repair_closest_damage {
        get {
            return _repair_closest_damage.Value;
        }
        set {
            if (value) {
                _repair_gun_damage.Value = false;
                _repair_shield_damage.Value = false;
                _repair_most_damage.Value = false;
                _repair_closest_damage.Value = true;
            }
            else if (_repair_gun_damage.Value || _repair_shield_damage.Value || _repair_most_damage.Value) {
                _repair_closest_damage.Value = value;
            }
        }
    }

    public bool repair_most_damage {
        get {
            return _repair_most_damage.Value;
        }
        set {
            if (value) {
                _repair_gun_damage.Value = false;
                _repair_shield_damage.Value = false;
                _repair_closest_damage.Value = false;
                _repair_most_damage.Value = true;
            }
            else if (_repair_gun_damage.Value || _repair_shield_damage.Value || _repair_closest_damage.Value) {
                _repair_most_damage.Value = value;
            }
        }
    }

    /// <summary>
    /// The priority group follows the same rule: true clears the other three, and false is ignored
    /// when this is the only true option.
    /// </summary>
    public bool repair_damage_over_fab {
        get {
            return _repair_damage_over_fab.Value;
        }
        set {
            if (value) {
                _repair_damage_over_fab.Value = true;
                _repair_high_fab_over_damage.Value = false;
                _repair_med_fab_over_damage.Value = false;
                _repair_low_fab_over_damage.Value = false;
            }
            else if (_repair_high_fab_over_damage.Value || _repair_med_fab_over_damage.Value || _repair_low_fab_over_damage.Value) {
                _repair_damage_over_fab.Value = value;
            }
        }
    }

    public bool repair_high_fab_over_damage {
        get {
            return _repair_high_fab_over_damage.Value;
        }
        set {
            if (value) {
                _repair_damage_over_fab.Value = false;
                _repair_high_fab_over_damage.Value = true;
                _repair_med_fab_over_damage.Value = false;
                _repair_low_fab_over_damage.Value = false;
            }
            else if (_repair_damage_over_fab.Value || _repair_med_fab_over_damage.Value || _repair_low_fab_over_damage.Value) {
                _repair_high_fab_over_damage.Value = value;
            }
        }
    }

    public bool repair_med_fab_over_damage {
        get {
            return _repair_med_fab_over_damage.Value;
        }
        set {
            if (value) {
                _repair_damage_over_fab.Value = false;
                _repair_high_fab_over_damage.Value = false;
                _repair_med_fab_over_damage.Value = true;
                _repair_low_fab_over_damage.Value = false;
            }
            else if (_repair_high_fab_over_damage.Value || _repair_damage_over_fab.Value || _repair_low_fab_over_damage.Value) {
                _repair_med_fab_over_damage.Value = value;
            }
        }
    }

    public bool repair_low_fab_over_damage {
        get {
            return _repair_low_fab_over_damage.Value;
        }
        set {
            if (value) {
                _repair_damage_over_fab.Value = false;
                _repair_high_fab_over_damage.Value = false;
                _repair_med_fab_over_damage.Value = false;
                _repair_low_fab_over_damage.Value = true;
            }
            else if (_repair_high_fab_over_damage.Value || _repair_med_fab_over_damage.Value || _repair_damage_over_fab.Value) {
                _repair_low_fab_over_damage.Value = value;
            }
        }
    }

    /// <summary>
    /// Returns the mean health over both sides, reading rightDamage with leftDamage's indices, and
    /// returns 1 when leftDamage is null. For example, healths of 1 and 0.5 on each side give 3/4 =
    /// 0.75. An empty leftDamage gives 0/0, which is NaN in float arithmetic.
    /// </summary>
    public float GetHealth() {
        if (leftDamage == null) return 1;
        float max = leftDamage.Length*2;
        float sum = 0;
        for (int i = 0; i < leftDamage.Length; i++) {
            sum+=rightDamage[i].health;
            sum+=leftDamage[i].health;
        }
        return sum/max;
    }

    /// <summary>
    /// Makes a deep copy by an XML round trip through memory. Observers and WatchedBool objects in
    /// the copy are new, and the flags are rebuilt through the property setters.
    /// </summary>
    public GameState CloneState() {
        XmlSerializer serializer = new XmlSerializer(typeof(GameState));
        using (MemoryStream memoryStream = new MemoryStream()) {
            serializer.Serialize(memoryStream, this);
            memoryStream.Seek(0,SeekOrigin.Begin);
            GameState state_clone = serializer.Deserialize(memoryStream) as GameState;
            return state_clone;
        }
    }
}

/// <summary>
/// A named snapshot of a GameState, tagged with a level name.
/// </summary>
[XmlType(TypeName="CheckpointSave")]
[XmlInclude(typeof(GameState))]
public class CheckpointSave
{
    [XmlAttribute()]
    public string name;
    /// <summary>
    /// The default is the level loaded when the object is created, so new entries from Save are
    /// tagged with the current level.
    /// </summary>
    [XmlAttribute()]
    public string level_name = Application.loadedLevelName;
    public GameState state;
}

/// <summary>
/// The file root. The checkpoint_name and level_name fields are saved and tell Load which
/// checkpoint to resume.
/// </summary>
[XmlRoot(ElementName="GameStates")]
[XmlInclude(typeof(Achievements))]
[XmlInclude(typeof(CheckpointSave))]
public class GameStates
{
    public Achievements achievements = new Achievements();
    public CheckpointSave[] states = new CheckpointSave[0];
    [XmlIgnore]
    public GameState gamestate = new GameState();
    public string checkpoint_name = "Checkpoint";
    public string level_name = "tutorial";

    public static string getLoadSaveFilename() {
        string savefilename = "gamestate_live.xml";
        // Editor runs and built players use different file names, so each keeps its own save.
        if (Application.isEditor) {
            savefilename = "gamestate_editor.xml";
        }
        return Path.Combine(Application.persistentDataPath, savefilename);
    }

    /// <summary>
    /// Matches on both the name and the loaded level. It returns the stored object itself, not a
    /// clone, so changes to it alter the saved data. It returns null when nothing matches.
    /// </summary>
    public GameState getCheckpointByName(string name) {
        for (int i = 0; i < states.Length; i++) {
            if (states[i].name == name && Application.loadedLevelName == states[i].level_name) {
                return states[i].state;
            }
        }
        return null;
    }

    public static GameStates Load() {
        GameStates gamestates;
        XmlSerializer serializer = new XmlSerializer(typeof(GameStates));

        try {
            using (FileStream s = new FileStream(getLoadSaveFilename(), FileMode.Open)) {
                gamestates = serializer.Deserialize(s) as GameStates;
            }
        }
        catch (Exception e) {
            // A missing file or a storage error gives default data. Any other exception is
            // rethrown to the caller.
            if (e is FileNotFoundException || e is IsolatedStorageException) {
                gamestates = new GameStates();
            }
            else {
                throw;
            }
        }

        // The index is declared outside the loop so that afterwards it equals Length exactly when
        // no entry matched.
        int i = 0;
        for (; i < gamestates.states.Length; i++) {
            if (gamestates.states[i].name == gamestates.checkpoint_name && gamestates.states[i].level_name == gamestates.level_name) {
                // The checkpoint is cloned so that play does not change the stored snapshot before
                // the next Save.
                gamestates.gamestate = gamestates.states[i].state.CloneState();
                gamestates.checkpoint_name = gamestates.states[i].name;
                gamestates.level_name = gamestates.states[i].level_name;
                break;
            }
        }
        // When no saved checkpoint matches, play starts from a fresh default state. An empty array
        // keeps the GameState the constructor already made.
        if (gamestates.states.Length > 0 && i == gamestates.states.Length) {
            gamestates.gamestate = new GameState();
        }

        // Setting the baseline here means lifetime totals from the file do not count as this
        // session's score.
        gamestates.achievements.ResetSessionScore();

        return gamestates;
    }

    public void Save(ShipThrust ship, bool discard_current_state=false) {
        // When discard_current_state is true, merging is skipped and the file is rewritten as it
        // stands.
        if (!discard_current_state) {
            // Compare the checkpoints states, and add any resource increases to the next checkpoint
            gamestate.score += achievements.GetSessionScore();
            achievements.ResetSessionScore();

            gamestate.inventory_state = ship.inventory.GetSeralizableState();
            bool had_previous = false;
            float nanodust_diff = 0;
            int score_diff = 0;
            // This relies on array order. Entries after the matching checkpoint, whatever their
            // level, count as later checkpoints and receive its gains.
            for (int i = 0; i < states.Length; i++) {
                if (states[i].name == checkpoint_name && states[i].level_name == Application.loadedLevelName) {
                    // Gains are clamped at zero, so losing nanodust or score never lowers later
                    // checkpoints.
                    nanodust_diff = Mathf.Max(0,gamestate.nanodust-states[i].state.nanodust);
                    score_diff = Mathf.Max(0,gamestate.score-states[i].state.score);
                    states[i].state = gamestate.CloneState();
                    states[i].state.nanodust = Mathf.Max(states[i].state.nanodust,gamestate.nanodust);
                    states[i].state.score = Mathf.Max(states[i].state.score,gamestate.score);
                    had_previous = true;
                }
                else if (had_previous) {
                    states[i].state.nanodust+=nanodust_diff;
                    states[i].state.score+=score_diff;
                    Debug.Log("Delta'd checkpont save: "+states[i].name);
                }
            }
            // A checkpoint seen for the first time is appended at the end and tagged with the
            // current level by CheckpointSave's default.
            if (!had_previous) {
                CheckpointSave state_holder = new CheckpointSave();
                state_holder.name = checkpoint_name;
                state_holder.state = gamestate.CloneState();
                List<CheckpointSave> array_copy = new List<CheckpointSave>(states);
                array_copy.Add(state_holder);
                states = array_copy.ToArray();
            }
        }

        XmlSerializer serializer = new XmlSerializer(typeof(GameStates));
        // FileMode.Create replaces any existing file, and the whole root is written, including
        // achievements and the checkpoint to resume.
        using (FileStream s = new FileStream(getLoadSaveFilename(), FileMode.Create)) {
            serializer.Serialize(s, this);
        }
    }
}
