// The "tutorial" level: ship with every weapon and RepairLogic, dashboard with its buddies, theme, anchors,
// camera with FollowShip, paths, checkpoints, and one of each level script placed ahead of the ship.
// "greenlight_1" is the same level opening, as levels do, on the subsystem repair screen.
using System.Collections.Generic;
using UnityEngine;

public static partial class Game
{
    const int ShipLayer = 8, BaddieLayer = 9, WallLayer = 10;

    /// <summary>
    /// Builds the level in a fixed order: theme, camera with its HUD anchors and score, paths,
    /// ship, dashboard, scrolling backdrop with FollowShip, checkpoints, and last the level
    /// scripts, which name the paths and sit ahead of the ship at x 0.
    /// </summary>
    static void BuildTutorial()
    {
        BuildTheme(MTSSoundManager.AvailableMusic.Level1);
        GameObject cam = BuildCameras(0, 0);
        Transform ct = cam.transform;
        // Obj gives local z 0; each anchor is then moved to local z 10 so that, under the camera
        // at z -10, it lands on world z 0, e.g. AnchorTopLeft ends at (-1.2, 1.0, 0).
        Obj("AnchorTopLeft", -1.2f, 1.0f, ct).transform.localPosition = new Vector3(-1.2f, 1.0f, 10);
        Obj("AnchorBottomLeft", -1.2f, -1.0f, ct).transform.localPosition = new Vector3(-1.2f, -1.0f, 10);
        Obj("AnchorCenterRight", 1.5f, 0.6f, ct).transform.localPosition = new Vector3(1.5f, 0.6f, 10);
        GameObject score = Obj("Score", 0, 1.1f, ct);
        Bubble(score); score.AddComponent<Score>();

        BuildPaths();
        GameObject ship = BuildShip(0, 0);
        BuildDashboard(ct);

        GameObject tilemap = Obj("TileMap", 0, -1.28f);
        GameObject bg = Obj("Background", 0, -1.2f);
        Sprite(bg, "Backdrop/0"); bg.AddComponent<ResizeToFitCamera>();
        FollowShip fs = cam.AddComponent<FollowShip>();
        // FollowShip receives the ship and the two transforms built just above; the TileMap object
        // has no components and is made only to give it that transform.
        fs.ship = ship; fs.tilemap = tilemap.transform; fs.background = bg.transform;

        Obj("Checkpoint", 0, 0).AddComponent<Checkpoint>().text = "Tutorial start";
        Obj("Checkpoint2", 6.5f, 0).AddComponent<Checkpoint>().text = "Tutorial midway";
        BuildLevelScripts();
    }

    static void BuildPaths()
    {
        GameObject p = Obj("Paths", 0, 0);
        // Node lists per path: bulletpath runs straight up in steps of 10 units, smallbaddiepath
        // zig-zags 2 units to the left, and loop is a four-point diamond around (-0.3, 0).
        AddPath(p, "bulletpath", new Vector3(0, 0), new Vector3(0, 10), new Vector3(0, 20), new Vector3(0, 30));
        AddPath(p, "smallbaddiepath", new Vector3(0, 0), new Vector3(-0.5f, 0.3f), new Vector3(-1, 0), new Vector3(-1.5f, -0.3f), new Vector3(-2, 0));
        AddPath(p, "loop", new Vector3(0, 0), new Vector3(-0.3f, 0.3f), new Vector3(-0.6f, 0), new Vector3(-0.3f, -0.3f));
    }

    static void AddPath(GameObject g, string name, params Vector3[] nodes)
    {
        // Each path is its own iTweenPath component on the one Paths object, told apart only by
        // pathName.
        iTweenPath p = g.AddComponent<iTweenPath>();
        p.pathName = name;
        p.nodes = new List<Vector3>(nodes);
    }

    static GameObject BuildShip(float x, float y)
    {
        GameObject ship = Obj("Ship", x, y);
        ship.layer = ShipLayer;
        Sprite(ship, "MTS-MainShip-OrigSize/0");
        List<string> clips = new List<string>();
        // Three damage suffixes times three directions give nine clips, ordered Ship, ShipUp,
        // ShipDown, ShipDamage1 and so on; Anim makes the first, Ship, the looping default.
        foreach (string d in new[] { "", "Damage1", "Damage2" })
            foreach (string c in new[] { "Ship", "ShipUp", "ShipDown" }) clips.Add(c + d);
        Anim(ship, true, 4, clips.ToArray());
        Rigidbody2D rb = Body(ship);
        // fixedAngle stops the body from turning under collisions.
        rb.fixedAngle = true;
        PolygonCollider2D pc = ship.AddComponent<PolygonCollider2D>();
        // A triangle 0.24 units long and 0.12 high, with its nose at x 0.12.
        pc.points = new[] { new Vector2(-0.12f, -0.06f), new Vector2(-0.12f, 0.06f), new Vector2(0.12f, 0) };
        ShipThrust st = ship.AddComponent<ShipThrust>();
        st.lineColour = Color.cyan; st.lineColourSelected = Color.white;
        st.lineMaterial = Mat("ShipLine"); st.lineMaterialMenu = Mat("ShipLineMenu");
        // In any other scene, such as greenlight_1, showRepairs keeps its default.
        if (Application.loadedLevelName == "tutorial") st.showRepairs = false;   // the tutorial opens paused, not on the subsystem repair screen
        ship.AddComponent<RepairLogic>().buttonLine = Mat("RepairButtonLine");
        ship.AddComponent<Weapon_NormalShot>().icon = Mat("IconNormalShot");
        // The fast, dual and back shots are all Weapon_NormalShot_Base types, so one variable sets
        // each one's icon and name in turn.
        Weapon_NormalShot_Base w = ship.AddComponent<Weapon_FastShot>(); w.icon = Mat("IconFastShot"); w.weaponName = "Fast Shot";
        w = ship.AddComponent<Weapon_DualShot>(); w.icon = Mat("IconDualShot"); w.weaponName = "Dual Shot";
        w = ship.AddComponent<Weapon_BackShot>(); w.icon = Mat("IconBackShot"); w.weaponName = "Back Shot";
        ship.AddComponent<Weapon_Laser>().icon = Mat("IconLaser");
        ship.AddComponent<Weapon_Missile>().icon = Mat("IconMissile");
        Weapon_Bomb bomb = ship.AddComponent<Weapon_Bomb>();
        bomb.icon = Mat("IconBomb"); bomb.lineMaterial = Mat("BombLine");
        Weapon_Gravity_Well well = ship.AddComponent<Weapon_Gravity_Well>();
        well.icon = Mat("IconWell"); well.lineMaterial = Mat("WellLine");
        // The gun sits at x 0.14, just past the hull's nose, turned 270 degrees about z.
        Obj("ForwardGun", 0.14f, 0, ship.transform).transform.localEulerAngles = new Vector3(0, 0, 270);
        return ship;
    }

    /// The dashboard HUD at the left of the camera: buddies, power flow, damage template, power knob, fabricators.
    static void BuildDashboard(Transform cam)
    {
        GameObject d = Obj("Dashboard", -1.45f, 0, cam);
        // Same depth step as the anchors: local z 10 under the camera puts the dashboard at world
        // z 0.
        d.transform.localPosition = new Vector3(-1.45f, 0, 10);
        d.AddComponent<DashboardScript>();
        Transform dt = d.transform;
        foreach (string name in new[] { "GunBuddy", "ShieldBuddy" })
        {
            // GunBuddy goes 0.7 below the dashboard's centre and ShieldBuddy 0.7 above it.
            GameObject b = Obj(name, 0, name == "GunBuddy" ? -0.7f : 0.7f, dt);
            Sprite(b, "BuddySheet/0"); Bubble(b);
            GameObject lights = Obj("LightLevel", 0, 0, b.transform);
            // A non-looping clip, so LightLevel does not play by itself.
            Sprite(lights, "BuddySheet/10"); Anim(lights, false, 7, "LightLevel");
            GameObject eyes = Obj("Eyes", 0, 0.05f, b.transform);
            Sprite(eyes, "BuddySheet/20"); Anim(eyes, true, 2, "Blink"); eyes.tag = "animate_while_paused";
            eyes.AddComponent<BuddyEyesFlash>().buddy = name == "GunBuddy" ? BuddyEyesFlash.GunOrShield.GUN : BuddyEyesFlash.GunOrShield.SHIELD;
        }
        GameObject repair = Obj("RepairBuddy", 0, 0, dt);
        // Bubble adds a component on each call, so the repair buddy carries two TextBubbles.
        Sprite(repair, "BuddySheet/30"); Bubble(repair); Bubble(repair);
        Anim(repair, true, 4, "RepairIdle", "Repair", "Fabricate");
        // RepairEnd is registered separately because Anim above would have made it loop; this one
        // plays once.
        tk2dSpriteAnimator.HostAddClip("RepairEnd", 4, 12f, false);
        repair.tag = "animate_while_paused";
        foreach (string name in new[] { "PowerToGun", "PowerToShield" })
        {
            GameObject p = Obj(name, 0.12f, name == "PowerToGun" ? -0.3f : 0.3f, dt);
            Sprite(p, "PowerFlow/0"); Anim(p, true, 6, "PowerToMed", "PowerToHigh", "PowerToLow");
        }
        GameObject tmpl = Obj("DamageTemplate", 0.2f, -0.8f, dt);
        Sprite(tmpl, "BuddySheet/34");
        Obj("PowerKnob", 0.12f, 0, dt);
        // Four fabricators stacked 0.1 apart, from y -0.8 for Fab1 to -0.5 for Fab4.
        for (int i = 1; i <= 4; i++)
        {
            GameObject f = Obj("Fab" + i + "Anim", -0.1f, -0.9f + 0.1f * i, dt);
            Sprite(f, "Fab/0"); Anim(f, true, 14, "Waiting", "MissileFab", "GravLensFab");
        }
    }

    /// <summary>
    /// Every baddie gets the same layer, sprite, 0.12 box, damage model and shield profile;
    /// destroyOffScreen false leaves out BaddieDestroyWhenOffScreen, and body2D false skips the
    /// Rigidbody2D so a 3D Rigidbody can be added.
    /// </summary>
    static GameObject Baddie(string name, float x, float y, Transform parent = null, bool destroyOffScreen = true, bool body2D = true)
    {
        GameObject g = Obj(name, x, y, parent);
        g.layer = BaddieLayer;
        Sprite(g, "Baddies/0"); if (body2D) Body(g); Box(g, 0.12f, 0.12f);
        BaddieDamageModel dm = g.AddComponent<BaddieDamageModel>();
        dm.shieldProfile = new[] { 1f, 0.5f, 1f };
        if (destroyOffScreen) g.AddComponent<BaddieDestroyWhenOffScreen>();
        return g;
    }

    static Transform Gun(GameObject g, float x, float y, float angle)
    {
        // Each gun is a child named ForwardGun at the given offset, rotated by angle degrees about
        // z.
        Transform t = Obj("ForwardGun", x, y, g.transform).transform;
        t.localEulerAngles = new Vector3(0, 0, angle);
        return t;
    }

    static GameObject Wall(string name, float x, float y, float w, float h)
    {
        // Walls share WallLayer and get a solid box of w by h units; callers turn it into a
        // trigger when needed.
        GameObject g = Obj(name, x, y);
        g.layer = WallLayer;
        Sprite(g, "Walls/0"); Box(g, w, h);
        return g;
    }

    static void BuildLevelScripts()
    {
        BuddyComment bc = Obj("BuddyComment", 0.8f, 0).AddComponent<BuddyComment>();
        bc.buddy = BuddyComment.BuddyOfChoice.SHIELD; bc.texts = new[] { "Contacts ahead.\\nStay sharp." };

        BaddieFollowPath f = Baddie("PathBaddie", 2.0f, 0.5f).AddComponent<BaddieFollowPath>();
        f.pathName = "smallbaddiepath"; f.movePixelsPerSecond = 0.3f;
        // nano_dust is set on the damage model that Baddie already added.
        f.gameObject.GetComponent<BaddieDamageModel>().nano_dust = true;
        f.gameObject.AddComponent<DamageOnTouch>();

        GameObject t = Baddie("BulletTurret", 2.2f, -0.8f, null, false);
        Gun(t, 0, 0.1f, 0);
        t.AddComponent<RotateTowardsShip>();
        t.AddComponent<BulletShooterBaddie>().pattern = new[] { 1.5f };

        GameObject dust = Obj("NanoDustPickup", 1.0f, 0.4f);
        Sprite(dust, "NanoDust/0"); dust.AddComponent<DustCloseToShip>();

        GameObject m = Baddie("MissileTurret", 3.0f, 0.8f, null, false);
        Gun(m, -0.1f, 0, 90);
        m.AddComponent<MissileShooterBaddie>().pattern = new[] { 3f };

        GameObject l = Baddie("LaserTurret", 3.2f, -0.9f, null, false);
        Gun(l, -0.1f, 0, 90);
        l.AddComponent<LaserShooterBaddie>();

        // Unity's ConstantForce needs a (3D) Rigidbody, which cannot stand beside a Rigidbody2D.
        GameObject cf = Baddie("ForceBaddie", 3.6f, 0.3f, null, true, false);
        cf.AddComponent<Rigidbody>().mass = 200; // a heavy hull: its push of 100 moves it at 0.5 units/s²
        cf.AddComponent<ConstantForce>();
        cf.AddComponent<BaddieConstantForceWhenVisible>();

        // Segment and TailEnd are templates parked at (-100, -100), away from the level, and
        // handed to BaddieSegmentedTail as prefabs; each already carries a body and a hinge.
        GameObject seg = Obj("Segment", -100, -100); Sprite(seg, "Tail/0"); Body(seg); seg.AddComponent<HingeJoint2D>();
        GameObject tail = Obj("TailEnd", -100, -100); Sprite(tail, "Tail/1"); Body(tail); tail.AddComponent<HingeJoint2D>();
        BaddieSegmentedTail st = Baddie("TailBaddie", 4.0f, -0.5f).AddComponent<BaddieSegmentedTail>();
        st.segmentPrefab = seg.transform; st.tailPrefab = tail.transform; st.num_segments = 3;

        GameObject wave = Obj("Wave", 4.5f, 0);
        // The trigger box is 0.5 wide and 2.4 high, the full height of the 1.2-size camera's view.
        Rend(wave); Box(wave, 0.5f, 2.4f, true); wave.AddComponent<WaveKilledReward>();
        // The two baddies are children of Wave, so their offsets place them at world (4.5, 0.4)
        // and (4.5, -0.4).
        Baddie("WaveBaddie1", 0, 0.4f, wave.transform); Baddie("WaveBaddie2", 0, -0.4f, wave.transform);

        GameObject dot = Wall("DestroyOnTrigger", 5.0f, 0.9f, 0.2f, 0.2f);
        // Wall builds a solid box; this one is switched to a trigger, while ExplodeOnHit's box
        // below stays solid.
        dot.GetComponent<BoxCollider2D>().isTrigger = true; dot.AddComponent<DestroyOnTrigger>();
        Wall("ExplodeOnHit", 5.2f, -0.9f, 0.2f, 0.2f).AddComponent<ExplodeOnHit>();
        GameObject cr = Obj("Crusher", 5.5f, 1.2f);
        cr.layer = WallLayer;
        Sliced(cr, 32, 16);
        // The Crusher's box is a trigger 0.32 by 1.2 units on WallLayer.
        Box(cr, 0.32f, 1.2f, true); cr.AddComponent<Crusher>();
        Wall("SpikeWall", 6.0f, -1.1f, 1f, 0.2f).AddComponent<DamageOnTouch>();

        for (int i = 0; i < 3; i++)
        {
            // Vines sit at x 1.5, 3.0 and 4.5, with sprites Vines/0 to Vines/2.
            GameObject v = Obj("Vine" + i, 1.5f + 1.5f * i, 1.1f);
            Sprite(v, "Vines/" + i); v.AddComponent<WiggleVine>();
        }
        GameObject sp = Obj("DashboardSetpiece", 7.0f, 0);
        DashboardSetpiece ds = sp.AddComponent<DashboardSetpiece>();
        // The three actors are children of the setpiece at x offsets -0.3, 0 and 0.3, that is
        // world x 6.7, 7.0 and 7.3.
        ds.gunBuddy = SetpieceActor("SetGunBuddy", -0.3f, sp); ds.shieldBuddy = SetpieceActor("SetShieldBuddy", 0, sp);
        ds.repairBuddy = SetpieceActor("SetRepairBuddy", 0.3f, sp);
        GameObject fade = Obj("FadeSign", 7.2f, 0.5f); Sprite(fade, "Signs/0"); fade.AddComponent<FadeOutAfter>();
        GameObject al = Obj("AliensSetpiece", 7.5f, 0);
        AliensSetpiece a = al.AddComponent<AliensSetpiece>();
        a.marundus = SetpieceActor("Marundus", -0.4f, al); a.blob = SetpieceActor("Blob", 0, al); a.technos = SetpieceActor("Technos", 0.4f, al);
        // MarundusIdle becomes the default clip but, being non-looping, does not play
        // automatically.
        Anim(a.marundus.gameObject, false, 6, "MarundusIdle", "MarundusDie");
        GameObject arm = Obj("WavingArm", 8.0f, -0.8f); Sprite(arm, "Arm/0"); arm.AddComponent<WaveArm>();

        // The boss waits inside a gate baddie that frees it when destroyed (BaddieDamageModel.enable_children_on_death),
        // since a boss stops the scrolling from its Awake on.
        GameObject gate = Baddie("BossGate", 8.6f, 0, null, false);
        gate.GetComponent<BaddieDamageModel>().enable_children_on_death = true;
        // The boss sits 0.4 right of the gate, at world x 9.0, on the baddie layer with a
        // kinematic body.
        GameObject boss = Obj("Boss", 0.4f, 0, gate.transform);
        boss.layer = BaddieLayer;
        Sprite(boss, "Boss/0"); Body(boss, true);
        boss.AddComponent<Boss1Brain>().boss_music = MTSSoundManager.AvailableMusic.BossFight2;
        GameObject bm = Baddie("BossMissileTurret", 0.3f, 0.4f, boss.transform, false);
        // Both boss weapons carry the Watch For Destroyed tag and are children of the boss, so
        // they stay inactive along with it.
        bm.tag = "Watch For Destroyed"; Gun(bm, -0.1f, 0, 90); bm.AddComponent<MissileShooterBaddie>().pattern = new[] { 3f };
        GameObject bl = Baddie("BossLaser", -0.3f, -0.4f, boss.transform, false);
        bl.tag = "Watch For Destroyed"; Gun(bl, -0.1f, 0, 90); bl.AddComponent<LaserShooterBaddie>();
        GameObject ap = Obj("AttachPoint", -0.3f, 0, boss.transform);
        ap.transform.localEulerAngles = new Vector3(0, 0, 90);
        // The attach point faces 90 degrees about z, like the boss turrets' guns.
        AttachPointBullet apb = ap.AddComponent<AttachPointBullet>(); apb.pattern = new[] { 2f };
        // Inactive objects get no Awake, so neither the boss nor its children wake until the
        // gate's death enables them.
        boss.SetActive(false);

        // The last object, at x 11 past the boss, carries the titlescreen scene name.
        ChangeSceneAt cs = Obj("ChangeScene", 11.0f, 0).AddComponent<ChangeSceneAt>();
        cs.scene_name = "titlescreen";
    }

    static Transform SetpieceActor(string name, float x, GameObject parent)
    {
        // Each actor sits on the parent's line at the given x, with a sprite named after it and a
        // bubble; callers get its transform.
        GameObject g = Obj(name, x, 0, parent.transform);
        Sprite(g, "Setpiece/" + name); Bubble(g);
        return g.transform;
    }
}
