// Building blocks the scene builders share: objects, sprites, animators with placeholder clips, bodies,
// colliders, the theme and the cameras, in their plainest working form.
using System.Collections.Generic;
using UnityEngine;

public static partial class Game
{
    /// <summary>
    /// Every object made through Obj with track left true is appended here in creation order;
    /// nothing in this file removes an entry.
    /// </summary>
    static readonly List<GameObject> built = new List<GameObject>();

    /// A GameObject at a local position under an optional parent; tracked so "where" finds it while inactive.
    static GameObject Obj(string name, float x, float y, Transform parent = null, bool track = true)
    {
        GameObject g = new GameObject(name);
        // The parent is set first so that the x and y below are in the parent's space; with no
        // parent they are world coordinates, and z is always 0 here.
        if (parent != null) g.transform.parent = parent;
        g.transform.localPosition = new Vector3(x, y, 0);
        if (track) built.Add(g);
        return g;
    }

    static Renderer Rend(GameObject g)
    {
        // Reuses any renderer already on the object and adds a MeshRenderer only when there is
        // none, so Sprite, Sliced and Anim can all call it on one object without stacking
        // renderers.
        Renderer r = g.GetComponent<Renderer>();
        if (r == null) r = g.AddComponent<MeshRenderer>();
        return r;
    }

    static tk2dSprite Sprite(GameObject g, string sprite)
    {
        tk2dSprite s = g.AddComponent<tk2dSprite>();
        Rend(g);
        s.SetSprite(sprite);
        return s;
    }

    static tk2dSlicedSprite Sliced(GameObject g, float w, float h)
    {
        tk2dSlicedSprite s = g.AddComponent<tk2dSlicedSprite>();
        Rend(g);
        s.dimensions = new Vector2(w, h);
        return s;
    }

    /// An animator whose library holds the named placeholder clips (the first is the default clip).
    static tk2dSpriteAnimator Anim(GameObject g, bool loop, int frames, params string[] clips)
    {
        tk2dSpriteAnimator a = g.GetComponent<tk2dSpriteAnimator>();
        // An existing animator is reused, so calling Anim again on the same object only registers
        // more clips with it.
        if (a == null) { a = g.AddComponent<tk2dSpriteAnimator>(); Rend(g); }
        foreach (string c in clips) tk2dSpriteAnimator.HostAddClip(c, frames, 12f, loop);
        // Only the first call that brings clips sets the default; playAutomatically follows loop,
        // so looping clips start by themselves while one-shot clips wait to be played.
        if (a.HostDefaultClip == null && clips.Length > 0) { a.HostDefaultClip = clips[0]; a.playAutomatically = loop; }
        return a;
    }

    static Rigidbody2D Body(GameObject g, bool kinematic = false)
    {
        Rigidbody2D b = g.AddComponent<Rigidbody2D>();
        // Zero gravity keeps every body from falling; kinematic stays false unless asked for.
        b.gravityScale = 0;
        b.isKinematic = kinematic;
        return b;
    }

    static BoxCollider2D Box(GameObject g, float w, float h, bool trigger = false)
    {
        BoxCollider2D c = g.AddComponent<BoxCollider2D>();
        c.size = new Vector2(w, h);
        c.isTrigger = trigger;
        return c;
    }

    static TextBubble Bubble(GameObject g)
    {
        TextBubble b = g.AddComponent<TextBubble>();
        return b;
    }

    static MTSTheme BuildTheme(MTSSoundManager.AvailableMusic music)
    {
        MTSTheme t = Obj("Theme", 0, 0).AddComponent<MTSTheme>();
        t.menuLineMaterial = Mat("MenuLine");
        t.patherLineMaterial = Mat("PatherLine");
        t.patherLineWeaponMaterial = Mat("PatherLineWeapon");
        t.weaponLineMaterial = Mat("WeaponLine");
        t.inventoryLineMaterial = Mat("InventoryLine");
        t.tacticalLineMaterial = Mat("TacticalLine");
        t.shieldLineMaterial = Mat("ShieldLine");
        t.tutorialSpeakNoise = Clip("SpeakNoise", 0.1f);
        t.levelMusic = music;
        return t;
    }

    /// The main camera (orthographic, 2.4 world units high, tagged MainCamera).
    static GameObject BuildCameras(float x, float y)
    {
        GameObject g = Obj("Main Camera", x, y);
        // Obj put the camera at z 0; it is moved to z -10 so it sits in front of the sprites on
        // the z 0 plane.
        g.transform.position = new Vector3(x, y, -10);
        g.tag = "MainCamera";
        Camera c = g.AddComponent<Camera>();
        // Orthographic size is half the view height; BuildIntro raises it to 3.2, a view 6.4 units
        // high.
        c.orthographicSize = 1.2f;
        g.AddComponent<tk2dCamera>();
        g.AddComponent<AudioSource>();
        g.AddComponent<AudioSource>();
        g.AddComponent<AudioSource>();
        return g;
    }
}
