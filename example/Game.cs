// Unity's part for the game: sets up scenes and resources, and turns one text command a line into
// host input, frames and reports. Screen coordinates are Unity's (origin bottom-left, pixels).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static partial class Game
{
    /// <summary>
    /// Invariant culture makes parsing and printing use '.' for decimals on any machine locale, so
    /// "1.5" parses as 1.5 and a time prints as "12.35".
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static System.IO.TextWriter Out { get { return Host.Out; } }

    /// Resets the host and registers every scene and resource.
    public static void Setup()
    {
        Host.Reset();
        built.Clear();
        RegisterResources();
        Host.RegisterScene("titlescreen", BuildTitleScreen);
        Host.RegisterScene("intro", BuildIntro);
        Host.RegisterScene("tutorial", BuildTutorial);
        // Loading "greenlight_1" runs the same builder as "tutorial", so both names build the same
        // scene.
        Host.RegisterScene("greenlight_1", BuildTutorial);
    }

    public static void Start(string scene)
    {
        Host.LoadScene(scene);
    }

    /// Runs one command line (see the README for the list).
    public static void Execute(string line)
    {
        // Text from the first '#' onward is dropped, so "click 10 20 # ok" becomes "click 10 20 ",
        // which then splits on spaces and tabs into ["click", "10", "20"].
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        // Run gets both the tokens and the trimmed text, because gui and where read everything
        // after the first space. A bad number, a missing argument or an unknown object name throws
        // here and is printed with its line, so a script keeps running.
        try { Run(a, line.Trim()); }
        catch (Exception e) { Out.WriteLine("error: " + line.Trim() + ": " + e); }
    }

    static float F(string s) { return float.Parse(s, Inv); }
    /// <summary>
    /// The mouse button is optional and defaults to 0: "click 5 5" uses button 0, while "click 5 5
    /// 1" uses button 1.
    /// </summary>
    static int Btn(string[] a, int i) { return a.Length > i ? int.Parse(a[i]) : 0; }

    static void Run(string[] a, string line)
    {
        switch (a[0])
        {
            case "frames": Host.RunFrames(int.Parse(a[1])); break;
            case "mouse": Host.MoveMouse(new Vector2(F(a[1]), F(a[2]))); Host.RunFrame(); break;
            case "down": Host.MouseDown(Btn(a, 1)); Host.RunFrame(); break;
            case "up": Host.MouseUp(Btn(a, 1)); Host.RunFrame(); break;
            case "click": Click(F(a[1]), F(a[2]), Btn(a, 3)); break;
            // Two full clicks with button 0 at the same point, four frames in all.
            case "dblclick": Click(F(a[1]), F(a[2]), 0); Click(F(a[1]), F(a[2]), 0); break;
            case "drag":
            {
                Vector2 p1 = new Vector2(F(a[1]), F(a[2])), p2 = new Vector2(F(a[3]), F(a[4]));
                int b = Btn(a, 5);
                Host.MoveMouse(p1); Host.RunFrame();
                Host.MouseDown(b); Host.RunFrame();
                // Five intermediate moves at 0.2, 0.4, 0.6, 0.8 and 1.0 of the way, one frame
                // each, so "drag 0 0 100 0" visits x = 20, 40, 60, 80 and 100. The whole drag
                // takes eight frames.
                for (int i = 1; i <= 5; i++) { Host.MoveMouse(Vector2.Lerp(p1, p2, i / 5f)); Host.RunFrame(); }
                Host.MouseUp(b); Host.RunFrame();
                break;
            }
            case "scroll": Host.Scroll(F(a[1])); Host.RunFrame(); break;
            case "key":
            {
                // The key name is matched to KeyCode ignoring case. "alt" or "shift" anywhere
                // among the tokens sets that modifier, for example "key a shift".
                KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                Host.Key(k, a.Contains("alt"), a.Contains("shift"));
                Host.RunFrame();
                break;
            }
            case "collide":
                // The vector needs both tokens 3 and 4; with fewer than five tokens it is zero.
                // Unlike the input commands, collide and trigger run no frame.
                Host.Collide(Need(a[1]), Need(a[2]), a.Length > 4 ? new Vector2(F(a[3]), F(a[4])) : Vector2.zero);
                break;
            // The trigger enters unless the fourth token is exactly "exit".
            case "trigger": Host.Trigger(Need(a[1]), Need(a[2]), a.Length < 4 || a[3] != "exit"); break;
            // The label keeps its inner spaces, so "gui Start Game" presses "Start Game".
            case "gui": Host.ClickGUIButton(line.Substring(line.IndexOf(' ') + 1)); Host.RunFrame(); break;
            case "screen": PrintScreen(); break;
            case "where": Where(line.Substring(line.IndexOf(' ') + 1)); break;
            case "load": Host.LoadScene(a[1]); break;
            case "record":
                // Only sprites that exist at this moment get a VideoElement; sprites made later
                // are not recorded.
                Camera.main.gameObject.AddComponent<RecordVideo>();
                foreach (tk2dSprite s in UnityEngine.Object.FindObjectsOfType<tk2dSprite>()) s.gameObject.AddComponent<VideoElement>();
                break;
            case "replay": Camera.main.GetComponent<tk2dCamera>().StartCoroutine(VideoElement.PlayBack()); break;
            default: Out.WriteLine("unknown command: " + line); break;
        }
    }

    /// <summary>
    /// The move runs no frame of its own; press and release each get one, so a click takes two
    /// frames.
    /// </summary>
    static void Click(float x, float y, int b)
    {
        Host.MoveMouse(new Vector2(x, y));
        Host.MouseDown(b); Host.RunFrame();
        Host.MouseUp(b); Host.RunFrame();
    }

    /// <summary>
    /// Newlines become '|' so each text stays on one report line; null gives an empty string.
    /// </summary>
    static string Esc(string s) { return s == null ? "" : s.Replace("\n", "|"); }

    /// Prints the active text lines and the shown buttons with their screen positions.
    public static void PrintScreen()
    {
        Out.WriteLine("--- screen " + Application.loadedLevelName + " t=" + Time.realtimeSinceStartup.ToString("F2", Inv)
            + " timeScale=" + Time.timeScale.ToString(Inv));
        // Lines with the same text at the same rounded position print once, so duplicate lines
        // drawn over each other show a single entry.
        HashSet<string> seen = new HashSet<string>();
        // A copy is iterated, and only active lines with non-blank text are listed.
        foreach (Vectrosity.VectorLine l in Vectrosity.VectorLine.HostAll.ToList())
            if (l.HostText != null && l.active && l.HostText.Trim() != "")
            {
                string s = "text   " + P(l.HostTextPosition) + " \"" + Esc(l.HostText) + "\"";
                if (seen.Add(s)) Out.WriteLine(s);
            }
        foreach (MTSButton b in UnityEngine.Object.FindObjectsOfType<MTSButton>())
            Out.WriteLine("button " + P(b.screen_position) + " \"" + Esc(b.text) + "\"");
        Out.WriteLine("---");
    }

    /// <summary>
    /// Rounds to whole pixels: (511.6, 384.2) prints as "(512, 384)".
    /// </summary>
    static string P(Vector2 v) { return "(" + v.x.ToString("F0", Inv) + ", " + v.y.ToString("F0", Inv) + ")"; }

    static void Where(string name)
    {
        GameObject g = FindAny(name);
        if (g == null) { Out.WriteLine("where " + name + ": not found"); return; }
        Vector3 p = g.transform.position;
        // The screen point is (0, 0) when there is no main camera.
        Out.WriteLine("where " + name + ": (" + p.x.ToString("F3", Inv) + ", " + p.y.ToString("F3", Inv) + ", "
            + p.z.ToString("F3", Inv) + ") screen " + P(Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(p) : Vector2.zero)
            + " active " + g.activeInHierarchy);
    }

    /// <summary>
    /// Throws instead of returning null, so a command naming a missing object stops and Execute
    /// prints the error.
    /// </summary>
    static GameObject Need(string name)
    {
        GameObject g = FindAny(name);
        if (g == null) throw new ArgumentException("no object named " + name);
        return g;
    }

    /// Finds a GameObject by name, active or not: active ones first, then everything the builders made.
    public static GameObject FindAny(string name)
    {
        GameObject g = GameObject.Find(name);
        if (g != null) return g;
        // Destroyed roots come back null and are skipped. Passing true includes inactive children
        // and the root itself, and the first match in hierarchy order wins.
        foreach (GameObject root in built.ToList())
            if (root != null)
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                    if (t.name == name) return t.gameObject;
        return null;
    }
}
