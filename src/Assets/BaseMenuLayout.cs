/*
 * Base for menu layouts that hold a grid of MTSButton columns plus a Vectrosity crosshair line.
 * Subclasses place and show them in ShowMenu, and this class hides, destroys and hit-tests them.
 * Awake hides everything, so nothing shows until ShowMenu runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public abstract class BaseMenuLayout : MenuLayout
{
    public Color lineColour = Color.cyan;
    public float lineThickness = 8;
    /// <summary>
    /// The outer list holds columns and each inner list holds one column's buttons. It is the
    /// reference passed to ShowMenu, so clearing it also clears the caller's list.
    /// </summary>
    protected List<List<MTSButton>> buttons;
    protected VectorLine crosshairs;
    public Material lineMaterial;

    public abstract void ShowMenu(Vector2 position, List<List<MTSButton>> buttons);

    // Use this for initialization
    void Awake()
    {
        HideMenu();
    }

    public void HideMenu()
    {
        if (buttons != null)
        {
            foreach (List<MTSButton> column in buttons)
            {
                foreach (MTSButton button in column)
                {
                    button.Hide();
                }
            }
        }

        if (crosshairs != null)
        {
            crosshairs.active = false;
        }
    }

    public void DestroyMenuButtons()
    {
        // Hiding first also switches off the crosshair. Then every button is destroyed and every
        // column and the outer list are emptied.
        HideMenu();
        if (buttons != null)
        {
            foreach (List<MTSButton> column in buttons)
            {
                foreach (MTSButton button in column)
                {
                    button.DestroyButton(true);
                }
                column.Clear();
            }
            buttons.Clear();
        }
    }

    public bool HandeOnGUI(Event e)
    {
        if (e.type == EventType.MouseDown)
        {
            // Buttons are tested in column order, and only the first hit gets the click. Returning
            // true tells the caller the mouse-down was consumed.
            foreach (List<MTSButton> column in buttons)
            {
                foreach (MTSButton button in column)
                {
                    if (button.isHit((Vector2)Input.mousePosition))
                    {
                        button.handleClick();
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
