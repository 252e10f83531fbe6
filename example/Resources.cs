// The Resources the game loads by name: prefabs built as plain GameObjects (kept inactive, as assets that
// do not run) and blank placeholder art (sounds, music, materials) for every name the code uses.
using System.Collections.Generic;
using UnityEngine;

public static partial class Game
{
    /// <summary>
    /// Each is registered under its full path and named by it, 0.5 seconds long.
    /// </summary>
    static readonly string[] Sounds = {
        "SoundsNOYJ/Denied1", "SoundsNOYJ/Denied2", "SoundsNOYJ/Denied3", "SoundsNOYJ/Bleep1", "SoundsNOYJ/Bleep2", "SoundsNOYJ/Bleep3",
        "Sound/23", "Sound/gausshit" };
    static readonly string[] Music = { "Level1", "Level5v1Permaloopable", "BossFight2Permaloopable", "GameOver",
        "BossFight10Permaloopable", "RepairScreen", "BossFight5Permaloopable" };

    static void RegisterResources()
    {
        foreach (string s in Sounds) Host.RegisterResource(s, Clip(s, 0.5f));
        // Explosion1 to Explosion10 last 1 second each and PewPew1 to PewPew12 last 0.3 seconds.
        // These clips are named without their folder.
        for (int i = 1; i <= 10; i++) Host.RegisterResource("SoundsNOYJ/Explosion" + i, Clip("Explosion" + i, 1f));
        for (int i = 1; i <= 12; i++) Host.RegisterResource("SoundsNOYJ/PewPew" + i, Clip("PewPew" + i, 0.3f));
        // Music is registered under "MusicNOYJ/" plus its name, with the bare name on a 60-second
        // clip.
        foreach (string m in Music) Host.RegisterResource("MusicNOYJ/" + m, Clip(m, 60f));
        // Materials are registered under their bare names.
        foreach (string m in new[] { "ButtonBackground_Round", "ButtonBackground_Square", "LineDottedMaterial" })
            Host.RegisterResource(m, Mat(m));

        Prefab("MTSButton").AddComponent<MTSButton>();
        Prefab("FabEmpty").AddComponent<FabEmpty>();
        Prefab("FabMissile").AddComponent<FabMissile>();
        Prefab("FabGravityLens").AddComponent<FabGravityLens>();

        GameObject g = Prefab("Bullet");
        // Bullet and Missile share layer 11, while BaddieBullet and BaddieMissile use layer 12.
        // Only the two bullets carry the IgnoreImpactDamage tag.
        Sprite(g, "MTS-Weapons/5"); Body(g); Box(g, 0.04f, 0.02f); g.layer = 11; g.tag = "IgnoreImpactDamage";
        BaddieFollowPath bfp = g.AddComponent<BaddieFollowPath>();
        bfp.pathName = "bulletpath"; bfp.movePixelsPerSecond = 6f; bfp.path_affected_by_gravity = false;
        g.AddComponent<BulletMove>();

        g = Prefab("Missile");
        Sprite(g, "MTS-Weapons/12"); Body(g); Box(g, 0.08f, 0.03f); g.layer = 11;
        // Path speeds: Bullet 6, Missile 1.5, BaddieMissile 0.8. BaddieBullet keeps
        // BaddieFollowPath's default.
        bfp = g.AddComponent<BaddieFollowPath>(); bfp.pathName = "bulletpath"; bfp.movePixelsPerSecond = 1.5f;
        g.AddComponent<GoodieMissile>();

        g = Prefab("Explosion1");
        Sprite(g, "Explosions/0");
        Anim(g, false, 8, "ExplosionSmall", "ExplosionMedium", "ExplosionLarge", "ExplosionMassive");
        g.AddComponent<Explosion1Script>();

        g = Prefab("BaddieBullet");
        Sprite(g, "MTS-Weapons/21"); Body(g); Box(g, 0.03f, 0.03f); g.layer = 12; g.tag = "IgnoreImpactDamage";
        bfp = g.AddComponent<BaddieFollowPath>(); bfp.pathName = "bulletpath";
        g.AddComponent<BaddieBulletMove>();

        g = Prefab("BaddieMissile");
        Sprite(g, "MTS-Weapons/13"); Body(g); Box(g, 0.08f, 0.03f); g.layer = 12;
        bfp = g.AddComponent<BaddieFollowPath>(); bfp.pathName = "bulletpath"; bfp.movePixelsPerSecond = 0.8f;
        g.AddComponent<BaddieMissileMove>();

        g = Prefab("NanoDust");
        Sprite(g, "NanoDust/0"); Anim(g, true, 4, "NanoDust");
        g.AddComponent<DustCloseToShip>();

        g = Prefab("Laser");
        Sliced(g, 320, 16); g.AddComponent<LaserDamage>();
        // A child placed 3.2 units along x under the laser holds its particle system.
        GameObject ps = Obj("Particle System", 3.2f, 0, g.transform, false);
        ps.AddComponent<ParticleSystem>(); Rend(ps);

        g = Prefab("GravityWell");
        g.AddComponent<GravityWell>();
        GameObject waves = Obj("GravWaves", 0, 0, g.transform, false);
        Sprite(waves, "GravWaves/0"); Anim(waves, true, 8, "GravBubble", "GravWave");

        // Prefabs are registered only after all of them are complete, under the name given to
        // Prefab. Clearing the list means a later Setup registers only the prefabs it builds
        // itself.
        foreach (GameObject p in prefabs) Host.RegisterResource(p.name, p);
        prefabs.Clear();
    }

    /// <summary>
    /// Filled by Prefab and emptied at the end of each RegisterResources call.
    /// </summary>
    static readonly List<GameObject> prefabs = new List<GameObject>();

    /// A prefab: built inactive (no Awake runs on it), registered under its Resources path once complete.
    static GameObject Prefab(string name)
    {
        GameObject g = new GameObject(name);
        g.SetActive(false);
        prefabs.Add(g);
        return g;
    }

    static Material Mat(string name)
    {
        // Each placeholder material uses the "Sprites/Default" shader and is named after its
        // resource.
        Material m = new Material(Shader.Find("Sprites/Default"));
        m.name = name;
        return m;
    }

    static AudioClip Clip(string name, float seconds)
    {
        return new AudioClip(name, seconds);
    }
}
