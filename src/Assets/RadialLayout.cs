/*
 * Places a menu's columns on an arc beside a world position and draws a small crosshair at that
 * position. Only each column's first button is positioned and shown. The arc's starting angle
 * tilts with the point's height on screen, and the arc flips to the other side near the left edge.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class RadialLayout : BaseMenuLayout
{
    public float radius = 100f;
    private Rect screenBounds = new Rect(0.1f, 0.1f, 0.9f, 0.9f);

    public override void ShowMenu(Vector2 position, List<List<MTSButton>> buttons)
    {
        // This must run before this.buttons is replaced, so that the previous menu's buttons are
        // destroyed rather than the new ones.
        DestroyMenuButtons();        
        
        this.buttons = buttons;
        transform.position = position;
        
        if (crosshairs == null)
        {
            Vector2[] points = new Vector2[4];
            // Created once and then reused. Discrete with four points draws two separate segments,
            // horizontal and vertical, each radius/2 long and centred on the point (±25 px at
            // radius 100).
            crosshairs = new VectorLine("RadialCrosshair", points, lineMaterial, lineThickness, LineType.Discrete, Joins.None);
            crosshairs.SetColor(lineColour);
        }
        
        Vector2 v = (Vector2)Camera.main.WorldToScreenPoint(position);
        crosshairs.points2[0] = v - new Vector2(-radius / 4, 0);
        crosshairs.points2[1] = v - new Vector2(radius / 4, 0);
        crosshairs.points2[2] = v - new Vector2(0, -radius / 4);
        crosshairs.points2[3] = v - new Vector2(0, radius / 4);
        
        crosshairs.active = true;
        crosshairs.SetTextureScale(1);
        crosshairs.Draw();
        
        int n = buttons.Count;
        float totalAngle = 140;
        float angleOffset = 20;
        // Example: with n = 8 at viewport y 0.5, the start is 20° and each step is 20°. At y 0.8
        // the start rises to 38°.
        angleOffset += 60 * (Camera.main.WorldToViewportPoint(transform.position).y - 0.5f);
        float deltaAngle = (totalAngle * Mathf.Deg2Rad) / (n - 1);
        float angleRads = angleOffset * Mathf.Deg2Rad;
        deltaAngle = -deltaAngle;
        // Negated angles put the buttons to the left of the point. A point within the left 40% of
        // the viewport flips them to the right.
        angleRads = -angleRads;

        if (Camera.main.WorldToViewportPoint(transform.position).x < 0.4f)
        {
            deltaAngle = -deltaAngle;
            angleRads = -angleRads;
        }

        foreach (List<MTSButton> column in buttons)
        {
            MTSButton button = column[0];

            Vector3 pos = (Camera.main.WorldToScreenPoint(transform.position));
            pos.x += Mathf.Sin(angleRads) * (radius * 2);
            // y is measured from the screen centre, not from the point. At pixelHeight 600, radius
            // 100 and 20°, y = 300 + cos20°·250 ≈ 535, while x shifts by sin20°·200 ≈ 68 px.
            pos.y = Camera.main.pixelHeight / 2;
            pos.y += Mathf.Cos(angleRads) * ((Camera.main.pixelHeight - radius) / 2);
            angleRads += deltaAngle;

            button.SetPosition((Vector2)pos, true);
            button.Show();
        }
    }

    private bool pointOnCircleVisible(Vector3 world_pos, float ang_rads)
    {
        Vector3 pos = Camera.main.WorldToScreenPoint(world_pos);

        pos.x += Mathf.Sin(ang_rads) * radius;
        pos.y += Mathf.Cos(ang_rads) * radius;

        return screenBounds.Contains(Camera.main.ScreenToViewportPoint(pos));
    }
}
