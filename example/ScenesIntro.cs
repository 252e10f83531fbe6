// The "intro" cutscene and the "titlescreen": the planet scene that opens and closes the intro, the
// launch-party room its IntroController directs, and the title screen's attract mode with its slide.
using UnityEngine;

public static partial class Game
{
    // No walls hold the room's bodies once the blast throws them (no contact solver), so they are heavy and drift slowly.
    const float RoomMass = 30f;

    static void BuildIntro()
    {
        BuildTheme(MTSSoundManager.AvailableMusic.BossFight10);
        // The room is shot wider than a level (120 px a unit): the ship's lines 3 units right of it and
        // the pilots' 154 px buttons fit the 1024x768 screen.
        BuildCameras(0, 0).GetComponent<Camera>().orthographicSize = 3.2f;

        // The room the IntroController directs; starts inactive, the planet scene switches it on.
        GameObject room = Obj("IntroRoot", 0, 0);
        Transform rt = room.transform;
        GameObject planetWindow = Obj("PlanetInWindow", 2f, 1.6f, rt); Sprite(planetWindow, "Planet/0");
        foreach (string n in new[] { "Room", "Tractor", "Cake", "Table", "Bulkheads", "Anchor" })
        {
            GameObject g = Obj(n, 0, 0, rt);
            Sprite(g, "Intro/" + n);
            if (n == "Tractor" || n == "Cake" || n == "Table") Body(g).mass = RoomMass;
        }
        GameObject tiles = Obj("TileMap Render Data", 0, 0, rt);
        foreach (string layer in new[] { "Background", "FarBackground", "Foreground" })
        {
            GameObject l = Obj(layer, 0, 0, tiles.transform);
            for (int i = 0; i < 5; i++) Obj("Chunk 0 " + i, i * 0.64f - 1.28f, 0, l.transform);
        }
        GameObject speaker = Obj("SpeakerLeft", -3.2f, 2.4f, rt);
        Bubble(speaker); speaker.AddComponent<SpeakerScript>();
        GameObject announcer = Obj("Announcer", -2.1f, -0.8f, rt);
        Sprite(announcer, "intro_people/8"); Body(announcer).mass = RoomMass; Bubble(announcer);
        announcer.AddComponent<AnnouncerScript>();
        GameObject ship = Obj("IntroShip", -5.2f, -0.3f, rt);
        Sprite(ship, "MTS-MainShip-OrigSize/0"); Body(ship).mass = RoomMass; Bubble(ship);
        ship.AddComponent<IntroShip>();
        for (int i = 0; i < 3; i++)
        {
            GameObject c = Obj("Crowd" + i, 2f + 0.8f * i, -2f, rt);
            Sprite(c, "intro_people/0"); Body(c).mass = RoomMass; c.AddComponent<CrowdScript>();
        }
        string[] jobs = { "Janitor", "Chef", "Accountant" };
        for (int i = 0; i < jobs.Length; i++)
        {
            GameObject p = Obj("Pilot" + i, -2.6f + 2f * i, -2f, rt);
            Sprite(p, "intro_people/3"); Body(p).mass = RoomMass;
            SelectablePilot sp = p.AddComponent<SelectablePilot>();
            sp.job_title = jobs[i]; sp.lineMaterial = Mat("PilotLine"); sp.lineColour = Color.cyan;
        }
        IntroController ic = room.AddComponent<IntroController>();
        room.AddComponent<AudioSource>();
        ic.alarmSound = Clip("Alarm", 2f); ic.music = Clip("IntroMusic", 60f); ic.tractorBeam = Clip("TractorBeam", 3f);
        ic.booms = new[] { Clip("Boom1", 1f), Clip("Boom2", 1f), Clip("Boom3", 1f) };
        ic.planet_in_window = planetWindow;

        // The planet scene: shown first, and again (its second OnEnable) when the facility blows apart.
        GameObject scene = Obj("PlanetScene", 0, 0);
        GameObject planet = Obj("Planet", 0, 0, scene.transform);
        Sprite(planet, "Planet/1"); Bubble(planet);
        PlanetController pc = planet.AddComponent<PlanetController>();
        pc.engine_noise = planet.AddComponent<AudioSource>();
        pc.engine_noise.clip = Clip("EngineNoise", 10f);
        pc.activate_on_end = room;
        pc.facility = Obj("Facility", 0.5f, 0.5f, scene.transform);
        pc.facility_left_half = Obj("FacilityLeft", 0.45f, 0.5f, scene.transform);
        pc.facility_right_half = Obj("FacilityRight", 0.55f, 0.5f, scene.transform);
        pc.debris = new[] { Obj("Debris0", 0.5f, 0.6f, scene.transform), Obj("Debris1", 0.5f, 0.4f, scene.transform) };
        pc.falling_ship = Obj("FallingShip", 0.5f, 0.5f, scene.transform);
        Sprite(pc.falling_ship, "MTS-MainShip-OrigSize/0"); Bubble(pc.falling_ship);
        foreach (GameObject g in new[] { pc.facility_left_half, pc.facility_right_half, pc.debris[0], pc.debris[1], pc.falling_ship })
            g.SetActive(false);
        ic.planet_controller = pc;
        room.SetActive(false);
    }

    static void BuildTitleScreen()
    {
        BuildTheme(MTSSoundManager.AvailableMusic.Level1);
        BuildCameras(0, 0);
        GameObject attract = Obj("AttractMode", 0, 0);
        attract.AddComponent<AttractMode>();
        GameObject slide = Obj("AttractSlide", 0, 0, attract.transform);
        slide.layer = 15;
        Sprite(slide, "AttractSlides/0"); Anim(slide, false, 6, "Slides");
        tk2dSpriteAnimator.HostAddClip("Slides", 6, 0f, false); // a slideshow: AttractMode picks each frame, none are timed
        Obj("DemoOutro", 0, 0).AddComponent<DemoOutroTouchChoices>();
        Obj("SampleInfo", 0, 0).AddComponent<SampleInfo>();
    }
}
