/*
 * Draws pooled screen-space buttons with Vectrosity lines and routes mouse, touch and scroll input
 * to them through one shared static manager. Each factory method picks a shape, size, depth and
 * theme values and calls CreateButton. CreateButton takes a button from ButtonFactory and calls
 * SetUp, which resets the button, shows it and registers it with Manager. Each LateUpdate checks
 * hover, steps the displayed colour toward target_colour and redraws only while dirty is set.
 * Manager.handleOnGUI reads Event.current, so it belongs in an OnGUI pass; it lets absorb
 * listeners swallow events first, then dispatches click, double click and drag to the deepest
 * button hit. DestroyButton slides an active button offscreen before marking it available for
 * reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MTSButton : PoolableMonoBehaviour, IMTSButton, IPoolableInit
{
    /// <summary>
    /// The style drives both Draw's outline and background geometry and isHit's test: SQUARE and
    /// RECTANGLE use a box test, and every other style uses a circle of radius diameter/2.
    /// </summary>
    public enum Style
    {
        ROUND,
        HEX_HORIZ,
        HEX_VERT,
        SQUARE,
        TRIANGLE_RIGHT,
        TRIANGLE_LEFT,
        TRIANGLE_UP,
        TRIANGLE_DOWN,
        RECTANGLE,
        DIAMOND,
    }
    /// <summary>
    /// Outline, filled background and optional icon strip. All three are created lazily in Draw and
    /// destroyed in SetUp, so a reused pooled button rebuilds them for its new shape.
    /// </summary>
    Vectrosity.VectorLine line;
    Vectrosity.VectorLine lineBG;
    Vectrosity.VectorLine lineIcon;
    float _texture_offset = 0;
    /// <summary>
    /// Setting the offset marks the button dirty, so the next LateUpdate redraws the outline with
    /// it.
    /// </summary>
    public float texture_offset { get { return _texture_offset; } set { _texture_offset = value; dirty = true; } }
    protected VectorTextLabel textLabel;
    VectorTextLabel.FontSize textSize;
    /// <summary>
    /// A higher depth wins in getButtonAt. Draw stacks the layers around it: text at depth+2,
    /// outline at depth, icon at depth-1 and background at depth-2.
    /// </summary>
    public int depth;
    public bool nobgcolour;
    Color bgcolor;
    public Vector2 screen_position;
    public float diameter;
    public float thickness;
    public Style style;
    public Material material;
    /// <summary>
    /// The colour currently on screen. LateUpdate moves it toward target_colour by 0.1 per channel
    /// per frame, and Draw derives the background (half) and text (1.2 times) colours from it.
    /// </summary>
    Color colour;
    public Color colourText;
    string _text;
    /// <summary>
    /// Recomputed by the text setter on every change of text.
    /// </summary>
    int textMaxLineLen, textNumLines;

    public ClickDelegate clickDelegate;
    public DragDelegate dragDelegate;
    public DoubleClickDelegate doubleClickDelegate;
    public OnOverOutDelegate onOverOutDelegate;

    Material button_background_round;
    Material button_background_square;
    Material button_background_hex;

    /// <summary>
    /// A single manager is shared by every button. It is created with the type, so it exists before
    /// any button registers and outlives every pooled instance.
    /// </summary>
    static readonly MTSButtonManager _instance = new MTSButtonManager();
    public static MTSButtonManager Manager { get { return _instance; } }

    bool shown;
    public bool showText = true;
    public Material iconMaterial;
    Vector2 slider_start = Vector2.zero;
    Vector2 slider_end = Vector2.zero;
    Vectrosity.VectorLine slider_line;

    /// <summary>
    /// This may be the caller's own WatchedBool, bound through SetSelectedWatched, so changing its
    /// value elsewhere recolours this button.
    /// </summary>
    WatchedBool selected;

    bool hover = false;

    DestroyDelegate cleanup_on_destroy = null; // Called when this button destroys itself

    /// <summary>
    /// Loads the background materials once per instance, before any Draw can use them.
    /// Resources.Load returns null for a name it cannot find.
    /// </summary>
    protected override void Awake ()
    {
        base.Awake ();

        button_background_round = (Material)Resources.Load ("ButtonBackground_Round",typeof(Material));
        button_background_square = (Material)Resources.Load ("ButtonBackground_Square",typeof(Material));
    }

    /// <summary>
    /// Assigning an equal string returns early and causes no redraw. Otherwise the setter recounts
    /// the lines, for example " POWER\n\nSCROLL\n WHEEL" gives 4 lines with a longest line of 6,
    /// and string.Empty gives 1 line of length 0. It also forces showText on, which is why SetUp
    /// assigns showText after text.
    /// </summary>
    public string text
    {
        get { return _text; }
        set
        {
            if (_text == value)
            {
                return;
            }
            _text = value;
            textNumLines = 0;
            textMaxLineLen = 0;
            var lines = _text.Split('\n');
            foreach (var l in lines)
            {
                textNumLines++;
                if (l.Length > textMaxLineLen)
                {
                    textMaxLineLen = l.Length;
                }
            }
            showText = true;
            dirty = true;
        }
    }


    /// <summary>
    /// This is the IPoolableInit hook. It ignores position and rotation, resets the text colour to
    /// the current colour and drops any hover listener left by a previous user.
    /// </summary>
    public void Init(Vector3 position, Quaternion rotation)
    {
        colourText = colour;
        onOverOutDelegate = null;
    }

    /// <summary>
    /// Returns false from SetUp until _DestroyButton finishes, and true otherwise.
    /// </summary>
    public bool isAvailable()
    {
        return available;
    }

    /// <summary>
    /// Every factory ends here. SetUp does the real configuration, shows the button and adds it to
    /// Manager.
    /// </summary>
    protected static MTSButton CreateButton(Vector2 screen_position, float diameter, float thickness, Style style, Material material, Color colour, string text, bool showText, ClickDelegate clickDelegate, DragDelegate dragDelegate, DoubleClickDelegate doubleClickDelegate, int depth = 0, bool nobgcolour = false, Material icon = null)
    {
        var rb = ButtonFactory.GetButton(Vector3.zero, default(Quaternion));
        rb.SetUp(screen_position, diameter, thickness, style, material, colour, text, showText, clickDelegate, dragDelegate, doubleClickDelegate, depth, nobgcolour, icon);
        return rb;
    }

    #region ButtonFactories
    /// <summary>
    /// The size scales with the screen: for example, a pixel height of 1080 and a ratio of 0.05
    /// give a diameter of 54 pixels. Depth 15 puts popouts above list and grid buttons at 10.
    /// </summary>
    public static MTSButton CreatePopoutButton(Vector2 screen_position, ClickDelegate clickDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.TRIANGLE_RIGHT, t.menuLineMaterial, t.ui_normal, "+", true, clickDelegate, null, null, 15, false);
    }

    /// <summary>
    /// List and grid buttons are placed at the origin, so callers move them with SetPosition.
    /// </summary>
    public static MTSButton CreateListButton(string text, ClickDelegate clickDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(Vector2.zero, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.RECTANGLE, t.menuLineMaterial, t.ui_normal, text, true, clickDelegate, null, null, 10, false);
    }

    public static MTSButton CreateGridButton(string text, ClickDelegate clickDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(Vector2.zero, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.SQUARE, t.menuLineMaterial, t.ui_normal, text, true, clickDelegate, null, null, 10, false);
    }

    /// <summary>
    /// Binds the new grid button to the caller's WatchedBool, so toggling that value recolours the
    /// button.
    /// </summary>
    public static MTSButton CreateGridButton(string text, ClickDelegate clickDelegate, ref WatchedBool selected)
    {
        var b = CreateGridButton(text, clickDelegate);
        b.SetSelectedWatched(ref selected);
        return b;
    }

    /// <summary>
    /// The given colour becomes the unselected colour, and the theme highlight is used when the
    /// button is selected.
    /// </summary>
    public static MTSButton CreateMenuButton(Vector2 screen_position, string text, ClickDelegate clickDelegate, Color colour)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.ROUND, t.menuLineMaterial, colour, text, true, clickDelegate, null, null, 15, false);
    }

    /// <summary>
    /// Uses the theme's normal UI colour for the overload above.
    /// </summary>
    public static MTSButton CreateMenuButton(Vector2 screen_position, string text, ClickDelegate clickDelegate = null)
    {
        var t = MTSTheme.getTheme();
        return CreateMenuButton(screen_position, text, clickDelegate, t.ui_normal);
    }

    /// <summary>
    /// This button has no click delegate. Scroll wheel input from the manager goes to the first
    /// active button in the list that has a drag delegate, which is not always this one.
    /// </summary>
    public static MTSButton CreatePowerDragButton(Vector2 screen_position, DragDelegate dragDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.ROUND, t.menuLineMaterial, t.ui_normal, " POWER\n\nSCROLL\n WHEEL", true, null, dragDelegate, null, 5);
    }

    /// <summary>
    /// Vectors shorter than 0.00001 return zero rather than being divided by a tiny magnitude, so a
    /// slider whose ends are equal gets no direction.
    /// </summary>
    Vector2 Normalized2D(Vector2 v)
    {
        float m = v.magnitude;

        if (m > 0.00001f)
        {
            return v/m;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Projects the point onto segment A–B and clamps it to the ends. With A=(0,0), B=(10,0) and
    /// P=(4,3): the direction is (1,0), t=4, and the result is (4,0). With P=(-2,5), t=-2, so the
    /// result is A.
    /// </summary>
    Vector2 ClosestPointOnLine(Vector2 vA, Vector2 vB, Vector2 vPoint)
    {
        var vVector1 = vPoint - vA;
        var vVector2 = Normalized2D(vB - vA);
        float d = Vector2.Distance(vA, vB);
        float t = Vector2.Dot(vVector2, vVector1);

        if (t <= 0)
        {
            return vA;
        }

        if (t >= d)
        {
            return vB;
        }

        Vector2 vVector3 = vVector2 * t;

        var vClosestPoint = vA + vVector3;

        return vClosestPoint;
    }

    /// <summary>
    /// The drag lambda calls SliderDragged on the same button that fired, so the track ends it
    /// reads are that button's own slider_start and slider_end.
    /// </summary>
    public static MTSButton CreateSliderButton(Vector2 screen_position, Vector2 end_pos, SliderDelegate sliderDelegate)
    {
        var t = MTSTheme.getTheme();
        var b = CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.menuLineThickness, Style.ROUND, t.menuLineMaterial, t.ui_normal, "SLIDE", true, null, (button, delta) => { button.SliderDragged(button, delta, sliderDelegate); }, null, 10);

        b.slider_start = screen_position;
        b.slider_end = end_pos;
        if (b.slider_line != null)
        {
            Vectrosity.VectorLine.Destroy(ref b.slider_line);
        }
        // The track is twice the menu line thickness, uses the tactical line material and sits one
        // depth below the button.
        b.slider_line = new Vectrosity.VectorLine("Slider Line", new Vector2[] { b.slider_start, b.slider_end }, t.ui_normal, t.tacticalLineMaterial, t.menuLineThickness * 2);
        b.slider_line.SetTextureScale(2, b.texture_offset);
        b.slider_line.depth = b.depth - 1;
        return b;
    }

    /// <summary>
    /// Constrains the proposed position to the track, moves the button by the constrained delta and
    /// reports its fraction along the track. With start (0,0), end (100,0) and the button at (20,0)
    /// dragged by (30,10): (50,10) projects to (50,0), the delta becomes (30,0) and the delegate
    /// receives 0.5.
    /// </summary>
    void SliderDragged(MTSButton button, Vector2 delta, SliderDelegate sliderDelegate)
    {
        var new_delta_pos = button.screen_position + delta;
        var new_pos = ClosestPointOnLine(this.slider_start, this.slider_end, new_delta_pos);
        delta = new_pos - button.screen_position;
        button.SetDeltaPosition(delta);
        var line_dist = Vector2.Distance(this.slider_start, this.slider_end);
        var pos_dist = Vector2.Distance(this.slider_start, button.screen_position);
        var distance = pos_dist / line_dist;

        sliderDelegate.Invoke(button, distance);
    }

    /// <summary>
    /// nobgcolour is true here, so the background is drawn transparent and only the outline shows.
    /// </summary>
    public static MTSButton CreateWeaponDragTargetButton(Vector2 screen_position, DragDelegate dragDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.patherLineThickness, Style.ROUND, t.patherLineMaterial, t.ui_normal, "DRAG", true, null, dragDelegate, null, 5, true);
    }

    /// <summary>
    /// Builds two linked buttons: a diamond drag handle and a left-pointing triangle size handle at
    /// 0.75 of its size. The size handle starts `size` world units to the left, converted through
    /// world space and back to the screen.
    /// </summary>
    public static MTSButton CreateWeaponDragTargetButtonWithSizer(Vector2 screen_position, float size, DragDelegate dragDelegate, ResizeDelegate resizeDelegate)
    {
        var t = MTSTheme.getTheme();
        // Declared before the size handle so its lambda can capture it. The lambda runs only on
        // later drags, after drag_button has been assigned.
        MTSButton drag_button = null;
        var size_button = CreateButton(Camera.main.WorldToScreenPoint(Camera.main.ScreenToWorldPoint(screen_position) + new Vector3(-size, 0, 0)), Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio * 0.75f, t.patherLineThickness, Style.TRIANGLE_LEFT, t.patherLineMaterial, t.ui_normal, "SIZE", true, null, (button, delta) =>
            {
                // The size handle moves only horizontally. world_delta is the world distance from
                // the drag handle to the proposed handle position, and when resizeDelegate returns
                // false the handle stays where it is.
                delta.y = 0;
                var world_delta = Vector2.Distance(Camera.main.ScreenToWorldPoint(drag_button.screen_position), Camera.main.ScreenToWorldPoint(button.screen_position + delta));
                if (resizeDelegate(button, world_delta))
                {
                    button.SetDeltaPosition(delta);
                }
            }, null, 5, true);

        drag_button = CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio, t.patherLineThickness, Style.DIAMOND, t.patherLineMaterial, t.ui_normal, "DRAG", true, null, (button, delta) =>
            {
                // Moving the drag handle carries the size handle by the same screen delta, which
                // keeps their spacing.
                dragDelegate(button, delta);
                size_button.SetDeltaPosition(delta);
            }, null, 5, true);
        
        // Destroying the returned drag handle also destroys the size handle, which the caller
        // never receives.
        drag_button.cleanup_on_destroy = (button) =>
            {
                size_button.DestroyButton();
            };

        return drag_button;
    }

    /// <summary>
    /// Large pather buttons are 1.1 times the standard size, show no text and accept double clicks.
    /// Small ones are 0.9 times, hide their text and sit at depth 3.
    /// </summary>
    public static MTSButton CreatePatherLargeButton(Vector2 screen_position, DragDelegate dragDelegate, DoubleClickDelegate doubleClickDelegate, Style style=Style.ROUND)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio * 1.1f, t.patherLineThickness, style, t.patherLineMaterial, t.ui_normal, string.Empty, true, null, dragDelegate, doubleClickDelegate, 5, true);
    }

    public static MTSButton CreatePatherSmallButton(Vector2 screen_position, DragDelegate dragDelegate, Style style=Style.ROUND)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.roundButtonRadius_ScreenHeight_Ratio * 0.9f, t.patherLineThickness, style, t.patherLineMaterial, t.ui_normal, string.Empty, false, null, dragDelegate, null, 3, true);
    }

    /// <summary>
    /// Hex buttons size from the hex radius ratio. An icon, when given, is drawn as a textured
    /// strip across the button.
    /// </summary>
    public static MTSButton CreateWeaponButton(Vector2 screen_position, string text, Material icon, ClickDelegate clickDelegate)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.hexButtonRadius_ScreenHeight_Ratio, t.weaponLineThickness, Style.HEX_HORIZ, t.weaponLineMaterial, t.ui_normal, text, true, clickDelegate, null, null, 10, false, icon);
    }

    public static MTSButton CreateStyleButton(Vector2 screen_position, string text, Style style, ClickDelegate clickDelegate = null)
    {
        var t = MTSTheme.getTheme();
        return CreateButton(screen_position, Camera.main.pixelHeight * t.hexButtonRadius_ScreenHeight_Ratio, t.weaponLineThickness, style, t.weaponLineMaterial, t.ui_normal, text, true, clickDelegate, null, null, 10);
    }
    #endregion

    /// <summary>
    /// Starts true and is cleared by SetUp, then set again by _DestroyButton.
    /// </summary>
    bool available = true;
    public void SetUp(Vector2 screen_position, float diameter, float thickness, Style style, Material material, Color colour, string text, bool showText, ClickDelegate clickDelegate, DragDelegate dragDelegate = null, DoubleClickDelegate doubleClickDelegate = null, int depth = 0, bool nobgcolour = false, Material icon=null)
    {
        // A fresh, unshared WatchedBool detaches a reused instance from whatever value it followed
        // before.
        var s = new WatchedBool(false);
        SetSelectedWatched(ref s);
        available = false;
        shown = false;
        this.screen_position = screen_position;
        this.diameter = diameter;
        this.thickness = thickness;
        this.style = style;
        this.material = material;
        selected_colour = MTSTheme.getTheme().ui_highlight;
        unselected_colour = colour;
        this.nobgcolour = nobgcolour;

        // The displayed colour starts fully transparent, so LateUpdate fades the button in. Going
        // from 0 to 1 at 0.1 per frame takes ten frames.
        this.colour = new Color(0, 0, 0, 0);
        SetColour(colour);
        // The text setter forces showText on, so the caller's showText must be assigned after it.
        this.text = text;
        this.showText = showText;
        this.clickDelegate = clickDelegate;
        this.dragDelegate = dragDelegate;
        this.doubleClickDelegate = doubleClickDelegate;
        this.depth = depth;
        hover_colour = MTSTheme.getTheme().ui_tutorialTextColour;
        iconMaterial = icon;
        // Removes lines left by a previous use of this pooled instance; Draw recreates them at the
        // next redraw.
        Vectrosity.VectorLine.Destroy(ref line);
        line = null;
        Vectrosity.VectorLine.Destroy(ref lineBG);
        lineBG = null;
        Vectrosity.VectorLine.Destroy(ref slider_line);
        slider_line = null;
        Vectrosity.VectorLine.Destroy(ref lineIcon);
        lineIcon = null;
        if (textLabel != null)
        {
            textLabel.DestroyText();
            textLabel = null;
        }
        // Show sets shown, which isHit needs, before the manager can hit-test the button.
        Show();
        Manager.Add(this);
        name = "RoundButton: " + text;
        dirty = true;
    }

    /// <summary>
    /// Stores the flag and picks the theme highlight or the unselected colour as the new resting
    /// colour.
    /// </summary>
    public void SetSelected(bool selected)
    {
        this.selected.Value = selected;
        SetColour(selected ? selected_colour : unselected_colour);
    }

    /// <summary>
    /// Keeps a reference to the caller's object and assigns its on_change rather than adding to it,
    /// then applies the current value at once.
    /// </summary>
    public void SetSelectedWatched(ref WatchedBool selected_watched)
    {
        selected = selected_watched;
        selected.on_change = () => { SetSelected(selected.Value); };
        SetSelected(selected.Value);
    }

    /// <summary>
    /// SetUp sets the selected and unselected colours. orig_colour is the resting colour restored
    /// when hover ends, hover_colour is shown while the pointer is over the button, and
    /// target_colour is what LateUpdate fades toward.
    /// </summary>
    Color selected_colour = Color.cyan;
    Color unselected_colour = Color.cyan;
    protected bool dirty = true;
    Color orig_colour = Color.black;
    Color hover_colour = Color.black;
    public Color target_colour = Color.white;
    /// <summary>
    /// An unchanged colour is ignored. Otherwise the resting colour and target both change, so a
    /// colour set while hovered replaces the hover colour until the pointer moves out and back in.
    /// </summary>
    public void SetColour(Color c)
    {
        if (orig_colour == c)
        {
            return;
        }
        orig_colour = c;
        target_colour = c;
    }

    /// <summary>
    /// Rebuilds all geometry from screen_position, diameter and style, and is called only from
    /// LateUpdate when dirty. It does nothing while t is null.
    /// </summary>
    void Draw()
    {
        if (t == null)
            return;

        t.position = Camera.main.ScreenToWorldPoint(screen_position) + new Vector3(0,0,2f);
        // The world size of diameter pixels, divided by 48, becomes the local scale.
        var scale = Camera.main.ScreenToWorldPoint(new Vector2(diameter, diameter)) - Camera.main.ScreenToWorldPoint(Vector2.zero);
        t.localScale = new Vector3(scale.x/48,scale.y/48,1);
        int lines = 4;
        float orientation = 0;

        float radius = diameter/2;

        // lines is the number of polygon sides for MakeEllipse, and orientation rotates the
        // polygon in degrees. Triangles also shrink radius to diameter/3.2, for example 20 for a
        // diameter of 64; radius is the background line width for non-box styles.
        switch (style)
        {
        case Style.HEX_HORIZ:
            lines = 6;
            orientation = 90;
            break;
        case Style.HEX_VERT:
            lines = 6;
            break;
        case Style.ROUND:
            lines = MTSTheme.getTheme().menuLineLines;
            break;
        case Style.TRIANGLE_RIGHT:
            lines = 3;
            radius = diameter / 3.2f;
            break;
        case Style.TRIANGLE_DOWN:
            lines = 3;
            orientation = 90;
            radius = diameter / 3.2f;
            break;
        case Style.TRIANGLE_LEFT:
            lines = 3;
            orientation = 180;
            radius = diameter / 3.2f;
            break;
        case Style.TRIANGLE_UP:
            lines = 3;
            orientation = 270;
            radius = diameter / 3.2f;
            break;
        case Style.SQUARE:
            lines = 4;
            orientation = 45;
            break;
        case Style.DIAMOND:
            lines = 4;
            break;
        case Style.RECTANGLE:
            lines = 4;
            orientation = 45;
            break;
        }

        // Both lines are created once, with lines*2 points because Discrete lines draw separate
        // point pairs.
        if (line == null)
        {
            Vectrosity.VectorLine.SetCamera ();
            line = new Vectrosity.VectorLine("RoundButton:" + textLabel, new Vector2[lines * 2], material,
                thickness, Vectrosity.LineType.Discrete, Vectrosity.Joins.Weld);
            lineBG = new Vectrosity.VectorLine("RoundButtonBG:" + textLabel, new Vector2[lines * 2], null, radius,
                Vectrosity.LineType.Discrete, Vectrosity.Joins.Weld);
        }
        var w = diameter/2;
        var h = w;
        var hthick = thickness/2;
        // A rectangle is four times as wide as a square: for a diameter of 40 the half width is
        // 80, so the box is 160 wide.
        if (style == Style.RECTANGLE)
        {
            w *= 4;
        }
        switch (style)
        {
        case Style.RECTANGLE:
            // The rect is inset by half the line thickness on each side, so the stroke stays
            // inside the area that isHit tests.
            line.MakeRect(new Rect(screen_position.x - (w - hthick), screen_position.y + (h - hthick), w * 2 - thickness, diameter - thickness));
            break;
        case Style.SQUARE:
            line.MakeRect( new Rect(screen_position.x - ((diameter - thickness) / 2),
                screen_position.y + ((diameter - thickness) / 2), diameter - thickness, diameter - thickness));
            break;
        default:
            line.MakeEllipse(screen_position, w, h, lines, orientation);
            break;
        }
        // Round, square and rectangle backgrounds are one horizontal segment as thick as the
        // diameter and spanning the full width. Other shapes get a half-size polygon whose line
        // width is radius.
        switch ( style )
        {
        case Style.ROUND:
        case Style.SQUARE:
        case Style.RECTANGLE:
            switch ( style )
            {
            case Style.ROUND:
                lineBG.Resize(new Vector2[2]{new Vector2 (screen_position.x - w, screen_position.y), new Vector2 (screen_position.x + w, screen_position.y)});
                lineBG.material = button_background_round;
                lineBG.lineWidth = diameter;
                break;
            default:
                    lineBG.Resize(new Vector2[2]{new Vector2 (screen_position.x - w, screen_position.y), new Vector2 (screen_position.x + w, screen_position.y)});
                lineBG.material = button_background_square;
                lineBG.lineWidth = diameter;
                break;
            }
            break;
        default:
            lineBG.material = button_background_square;
            lineBG.lineWidth = radius;
            lineBG.MakeEllipse (screen_position, w / 2, h / 2, lines, orientation);
            break;
        }
        line.depth = depth;
        lineBG.depth = depth - 2;
        // The background is half the current colour and the text 1.2 times it. A selected button
        // uses colour/1.2 for its background instead.
        bgcolor = colour * 0.5f;
        colourText = colour * 1.2f;

        line.SetColor (colour);
        line.SetTextureScale (2, texture_offset);
        if (!nobgcolour)
        {
            if (selected != null && selected.Value)
            {
                lineBG.SetColor(colour / 1.2f);
            }
            else
            {
                lineBG.SetColor(bgcolor);
            }
        }
        else
        {
            // nobgcolour keeps the background line but makes it transparent.
            lineBG.SetColor(new Color(1, 1, 1, 0));
        }

        // The icon is a single segment across the width with a line width equal to diameter, so on
        // non-rectangle styles it covers a diameter-by-diameter square.
        if (iconMaterial != null)
        {
            if (lineIcon == null)
            {
                var points = new Vector2[2];
                lineIcon = new Vectrosity.VectorLine("RoundButtonICON:" + textLabel, points, iconMaterial,
                    diameter, Vectrosity.LineType.Discrete, Vectrosity.Joins.Weld);
            }
            lineIcon.points2[0] = screen_position - new Vector2(w, 0);
            lineIcon.points2[1] = screen_position + new Vector2(w, 0);
            lineIcon.SetColor(colour);
            lineIcon.depth = depth - 1;
            lineIcon.SetTextureScale(1);
            lineIcon.Draw();
        }

        line.Draw ();
        lineBG.Draw ();
        DrawText();
        if (slider_line != null)
        {
            slider_line.Draw();
        }
    }

    /// <summary>
    /// Creates the label on the first draw that shows text, and afterwards only moves, recolours
    /// and re-texts it.
    /// </summary>
    void DrawText()
    {
        if (showText)
        {
            if (textLabel == null)
            {
                textLabel = new VectorTextLabel(screen_position, colourText, textSize, text,
                    VectorTextLabel.HorizAlign.Center, VectorTextLabel.VertAlign.Middle, depth + 2);
            }
            else
            {
                textLabel.Show();
                textLabel.position = screen_position;
                textLabel.text = text;
                textLabel.colour = colourText;
            }
        }
    }

    /// <summary>
    /// A hidden button is never hit. The circle test uses diameter/2 even for triangles, which are
    /// drawn at diameter/3.2, and the default branch is reached only for values outside the enum.
    /// </summary>
    public bool isHit(Vector2 point)
    {
        if (!shown)
        {
            return false;
        }
        switch (style)
        {
        case Style.ROUND:
        case Style.HEX_HORIZ:
        case Style.HEX_VERT:
        case Style.TRIANGLE_RIGHT:
        case Style.TRIANGLE_DOWN:
        case Style.TRIANGLE_LEFT:
        case Style.TRIANGLE_UP:
        case Style.DIAMOND:
            if (Vector2.Distance(point, screen_position) <= diameter/2)
            {
                return true;
            }
            break;
        case Style.RECTANGLE:
        case Style.SQUARE:
            var h = diameter/2;
            var w = h;
            if (style == Style.RECTANGLE)
            {
                w *= 4;
            }
            if(point.x >= screen_position.x - w && point.x <= screen_position.x + w &&
                point.y >= screen_position.y - h && point.y <= screen_position.y + h)
            {
                return true;
            }
            break;
        default:
            Debug.LogError("Unknown shape for isHit: " + style);
            break;
        }
        return false;
    }

    /// <summary>
    /// The click, drag and double-click handlers do nothing while hidden and return false in every
    /// case; the manager does not read the result.
    /// </summary>
    public bool handleClick()
    {
        if (!shown)
        {
            return false;
        }
        if (clickDelegate != null)
        {
            clickDelegate(this);
        }
        return false;
    }

    public bool handleDrag(Vector2 delta)
    {
        if (!shown)
        {
            return false;
        }
        if (dragDelegate != null)
        {
            dragDelegate(this, delta);
        }
        return false;
    }

    public bool handleDoubleClick()
    {
        if (!shown)
        {
            return false;
        }
        if (doubleClickDelegate != null)
        {
            doubleClickDelegate(this);
        }
        return false;
    }

    /// <summary>
    /// Turns off each line, hides the label and deactivates the game object, which stops LateUpdate
    /// from running. The shown flag makes repeat calls harmless.
    /// </summary>
    public void Hide()
    {
        if (!shown)
        {
            return;
        }
        if (line != null)
        {
            line.active = false;
        }
        if (lineBG != null)
        {
            lineBG.active = false;
        }
        if (textLabel != null)
        {
            textLabel.Hide();
        }
        if (slider_line != null)
        {
            slider_line.active = false;
        }
        if (lineIcon != null)
        {
            lineIcon.active = false;
        }
        gameObject.SetActive(false);
        shown = false;
    }

    /// <summary>
    /// Hover is handled as edges: target_colour and onOverOutDelegate change only when the pointer
    /// enters or leaves. Input.mousePosition is in pixels from the bottom left, the same space as
    /// screen_position.
    /// </summary>
    void LateUpdate()
    {
        if (isHit(Input.mousePosition))
        {
            if (!hover)
            {
                hover = true;
                dirty = true;
                target_colour = hover_colour;

                if (onOverOutDelegate != null)
                {
                    onOverOutDelegate(this, true);
                }
            }
        }
        else
        {
            if (hover)
            {
                hover = false;
                dirty = true;
                target_colour = orig_colour;
                if (onOverOutDelegate != null)
                {
                    onOverOutDelegate(this, false);
                }
            }
        }
        // Each channel moves 0.1 toward its target and is clamped so it does not overshoot. For
        // example, r going from 0.25 to 0.5 takes the values 0.35, 0.45 and then 0.5.
        if (colour != target_colour)
        {
            if (colour.r != target_colour.r)
            {
                if (colour.r < target_colour.r)
                {
                    colour.r += 0.1f;
                    if (colour.r > target_colour.r)
                    {
                        colour.r = target_colour.r;
                    }
                }
                else
                {
                    colour.r -= 0.1f;
                    if (colour.r < target_colour.r)
                    {
                        colour.r = target_colour.r;
                    }
                }
                dirty = true;
            }
            if (colour.g != target_colour.g)
            {
                if (colour.g < target_colour.g)
                {
                    colour.g += 0.1f;
                    if (colour.g > target_colour.g)
                    {
                        colour.g = target_colour.g;
                    }
                }
                else
                {
                    colour.g -= 0.1f;
                    if (colour.g < target_colour.g)
                    {
                        colour.g = target_colour.g;
                    }
                }
                dirty = true;
            }
            if (colour.b != target_colour.b)
            {
                if (colour.b < target_colour.b)
                {
                    colour.b += 0.1f;
                    if (colour.b > target_colour.b)
                    {
                        colour.b = target_colour.b;
                    }
                }
                else
                {
                    colour.b -= 0.1f;
                    if (colour.b < target_colour.b)
                    {
                        colour.b = target_colour.b;
                    }
                }
                dirty = true;
            }
            if (colour.a != target_colour.a)
            {
                if (colour.a < target_colour.a)
                {
                    colour.a += 0.1f;
                    if (colour.a > target_colour.a)
                    {
                        colour.a = target_colour.a;
                    }
                }
                else
                {
                    colour.a -= 0.1f;
                    if (colour.a < target_colour.a)
                    {
                        colour.a = target_colour.a;
                    }
                }
                dirty = true;
            }
        }
        // Draw runs at most once per frame however many changes set dirty.
        if (dirty)
        {
            Draw();
            dirty = false;
        }
    }

    /// <summary>
    /// The game object is activated so LateUpdate runs again, and dirty makes it redraw at the
    /// current position.
    /// </summary>
    public void Show()
    {
        if (shown)
        {
            return;
        }
        shown = true;
        gameObject.SetActive(true);
        if (line != null)
        {
            line.active = true;
        }
        if (lineBG != null)
        {
            lineBG.active = true;
        }
        if (textLabel != null)
        {
            textLabel.Show();
        }
        if (slider_line != null)
        {
            slider_line.active = true;
        }
        if (lineIcon != null)
        {
            lineIcon.active = true;
        }
        dirty = true;
    }

    /// <summary>
    /// With draw false, the hit test uses the new position at once, but nothing redraws until
    /// something else sets dirty.
    /// </summary>
    public void SetPosition(Vector2 position, bool draw = true)
    {
        if (position == screen_position)
        {
            return;
        }
        screen_position = position;
        if (draw)
        {
            dirty = true;
        }
    }

    /// <summary>
    /// A zero delta is ignored. Drags, the slider and the linked size handle all move buttons
    /// through this method.
    /// </summary>
    public void SetDeltaPosition(Vector2 delta)
    {
        if (delta == Vector2.zero)
        {
            return;
        }
        screen_position += delta;
        dirty = true;
    }

    public int getDepth()
    {
        return depth;
    }

    public float getDiameter()
    {
        return diameter;
    }

    /// <summary>
    /// Cleanup runs first, so linked buttons go with this one. Removal from the manager is
    /// immediate, so a button sliding off can no longer be clicked. When go is active the button
    /// slides off before release; otherwise it is released at once, since a coroutine cannot start
    /// there.
    /// </summary>
    public void DestroyButton(bool removeFromList = true)
    {
        if (cleanup_on_destroy != null)
        {
            cleanup_on_destroy(this);
            cleanup_on_destroy = null;
        }
        if (removeFromList)
        {
            Manager.Remove(this);
        }
        if (go.activeSelf)
        {
            StartCoroutine("MoveOff");
        }
        else
        {
            _DestroyButton();
        }
    }

    /// <summary>
    /// Hides the button and marks it available. Only the slider line is destroyed here; the other
    /// lines are kept until the next SetUp replaces them.
    /// </summary>
    void _DestroyButton()
    {
        Hide();
        available = true;
        this.name = "RoundButton: available (was " + textLabel + ")";
        if (slider_line != null)
        {
            Vectrosity.VectorLine.Destroy(ref slider_line);
        }
    }

    /// <summary>
    /// Slides in from one screen width to the left over about eleven frames. Each step shifts
    /// screen_position for that frame's draw and then restores it, so the logical position is
    /// unchanged afterwards.
    /// </summary>
    IEnumerator Move()
    {
        yield return null;
        Vector3 offscreen_offset = new Vector3((float)Screen.width, 0, 0);
        var p = 0f;
        while (p <= 1)
        {
            Vector3 saved_screen_pos = screen_position;
            screen_position = Vector3.Lerp(saved_screen_pos - offscreen_offset, saved_screen_pos, p);
            dirty = true; // Force draw
            yield return new WaitForEndOfFrame();
            screen_position = saved_screen_pos; // Restore
            p += 0.1f;
        }
        dirty = true;
    }

    /// <summary>
    /// Slides right by one screen width in the same shift-and-restore way, then hands the button
    /// back to the pool through _DestroyButton.
    /// </summary>
    IEnumerator MoveOff()
    {
        Vector3 offscreen_offset = new Vector3((float)Screen.width, 0, 0);
        var p = 0f;
        while ( p <= 1 )
        {
            Vector3 saved_screen_pos = screen_position;
            screen_position = Vector3.Lerp(saved_screen_pos, saved_screen_pos + offscreen_offset, p);
            dirty = true; // Force draw
            yield return new WaitForEndOfFrame();
            screen_position = saved_screen_pos; // Restore
            p += 0.1f;
        }
        dirty = true;
        _DestroyButton();
    }

    public class MTSButtonManager
    {
        /// <summary>
        /// A listener receives the depth of the pressed button, or -1 when none is under the
        /// pointer. Returning true swallows the mouse event before any button sees it.
        /// </summary>
        public interface IAbsorbClickDepthListener { bool ClickAtDepth(int depth); }
        public List<IAbsorbClickDepthListener> absorb_click_depth_listeners = new List<IAbsorbClickDepthListener>();

        public MTSButtonManager() {
            roundButtons = new System.Collections.ArrayList();
        }
        System.Collections.ArrayList roundButtons;
        public void Add(MTSButton b)
        {
            roundButtons.Add(b);
        }
        public void Remove(MTSButton b)
        {
            roundButtons.Remove(b);
        }

        /// <summary>
        /// The deepest hit button wins. A strict comparison keeps the earlier-added button on a
        /// tie, and the -999 start means a depth at or below -999 can never be chosen.
        /// </summary>
        public MTSButton getButtonAt(Vector2 position)
        {
            var max_depth = -999f;
            MTSButton hb = null;
            foreach (MTSButton rb in roundButtons)
            {
                if (rb.isHit(position) && (rb.getDepth() > max_depth))
                {
                    max_depth = rb.getDepth();
                    hb = rb;
                }
            }
            return hb;
        }

        public void RemoveAllButtons()
        {
            // Iterates a copy because a destroy callback can remove other buttons from
            // roundButtons; for example, a drag handle removes its size handle. The null check
            // skips destroyed Unity objects.
            foreach (MTSButton b in roundButtons.ToArray())
            {
                if (b != null)
                {
                    b.DestroyButton(false);
                }
            }
            roundButtons.Clear();
            absorb_click_depth_listeners.Clear();
        }

        MTSButton selectedButton;
        float timeOfLastClick = -1000;
        MTSButton buttonOfLastClick;
        public bool handleOnGUI()
        {
            bool handled = false;
            var e = Event.current;
            // Scrolling goes to the first active button with a drag delegate, with the delta
            // scaled by -10; for example, a wheel delta of (0,3) becomes (0,-30).
            if (e.type == EventType.ScrollWheel)
            {
                foreach (MTSButton b in roundButtons)
                {
                    if (b.gameObject.activeSelf && b.dragDelegate != null)
                    {
                        b.dragDelegate(b, -e.delta*10);
                        return true;
                    }
                }
            }
            if (e.isMouse && e.button == 0)
            {
                if (e.type == EventType.MouseDown)
                {
                    // The button found on press stays selected until release, so a drag keeps
                    // going even after the pointer leaves it.
                    selectedButton = getButtonAt(Input.mousePosition);
                    foreach (IAbsorbClickDepthListener listener in absorb_click_depth_listeners)
                    {
                        if (listener.ClickAtDepth((selectedButton != null) ? selectedButton.depth : -1))
                        {
                            return true;
                        }
                    }
                    if (selectedButton != null && !handled)
                    {
                        // A double click needs the same button pressed again within 0.35 seconds
                        // of real time. Resetting timeOfLastClick makes a third press start a new
                        // pair, and the initial -1000 means the first press is never a double
                        // click.
                        if (Time.realtimeSinceStartup - timeOfLastClick < 0.35f && selectedButton == buttonOfLastClick)
                        {
                            timeOfLastClick = -1000;
                            selectedButton.handleDoubleClick();
                        }
                        else
                        {
                            selectedButton.handleClick();
                            timeOfLastClick = Time.realtimeSinceStartup;
                            buttonOfLastClick = selectedButton;
                        }
                        handled = true;
                    }
                }
                else if (e.type == EventType.MouseDrag)
                {
                    foreach (IAbsorbClickDepthListener listener in absorb_click_depth_listeners)
                    {
                        if (listener.ClickAtDepth((selectedButton != null) ? selectedButton.depth : -1))
                        {
                            return true;
                        }
                    }
                    if (selectedButton != null)
                    {
                        Vector2 delta = Vector2.zero;
                        // With touch, the delta runs from the button's centre to the touch point,
                        // so the button jumps under the finger. With a mouse, the event delta's y
                        // is flipped because GUI events grow downward while screen positions grow
                        // upward.
                        if (Input.touchCount > 0)
                        {
                            var touch = Input.GetTouch(0);
                            delta = touch.position - selectedButton.screen_position;
                        }
                        else
                        {
                            delta = e.delta;
                            delta.y = -delta.y;
                        }

                        selectedButton.handleDrag(delta);
                        handled = true;
                    }
                }
                else if (e.type == EventType.MouseUp)
                {
                    // Release clears the selection unless a listener swallows the event, in which
                    // case selectedButton stays set.
                    foreach (IAbsorbClickDepthListener listener in absorb_click_depth_listeners)
                    {
                        if (listener.ClickAtDepth((selectedButton != null) ? selectedButton.depth : -1))
                        {
                            return true;
                        }
                    }
                    if (selectedButton != null)
                    {
                        handled = true;
                    }
                    selectedButton = null;
                }


            }
            return handled;
        }
    }
}
