/*
 * Wraps a Vectrosity VectorLine as a spline whose control points are kept in world space in
 * spline_points. For drawing, the line is rebuilt from those points projected to screen pixels
 * with Camera.main, drawn, and then rebuilt from the world points again. Between draws, GetPoint,
 * GetLength and the other distance queries therefore answer in world units. DrawSectionOfInterest
 * bends the path under GravityManager to preview a trajectory, then restores the stored points.
 * Any change to spline_points only shows up after MakeSpline runs, which RotatePath does for its
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class MTSVectorLineSpline : VectorLine
{
    /// <summary>
    /// World-space control points; the base line only holds whatever the last MakeSpline built from
    /// them.
    /// </summary>
    public List<Vector2> spline_points = new List<Vector2>();
    List<Vector2> partial_spline_points = new List<Vector2>();

    Color enemyLineColour;
    Camera maincam;

    bool loop = false;

    /// <summary>
    /// The base line starts with a 100-point buffer that MakeSpline fills with the interpolated
    /// curve.
    /// </summary>
    public MTSVectorLineSpline(Vector2[] path_to_spline, Color colour, Material material, float width)
        : base("MTSVectorLineSpline", new Vector2[100], colour, material, width)
    {
        ConstructorSetupSpline(path_to_spline);
    }

    public MTSVectorLineSpline(Vector2[] path_to_spline) : 
        base("MTSVectorLineSpline", new Vector2[100], null, 1)
    {
        ConstructorSetupSpline(path_to_spline);
    }

    /// <summary>
    /// Copies points, material, width, colours and the loop flag, then builds the curve with the
    /// copied loop setting into its own new buffer.
    /// </summary>
    public MTSVectorLineSpline(MTSVectorLineSpline original):
        base("MTSVectorLineSpline", new Vector2[100], null, 1)
    {
        this.spline_points.AddRange(original.spline_points);
        this.material = original.material;
        this.lineWidth = original.lineWidth;
        this.SetColor(original.color);
        this.enemyLineColour = original.enemyLineColour;
        this.loop = original.loop;
        this.MakeSpline(this.spline_points.ToArray(), loop);
    }

    /// <summary>
    /// Builds an open curve, since loop is still false here, and takes the enemy colour from the
    /// scene theme, so the Theme object must already exist.
    /// </summary>
    void ConstructorSetupSpline(Vector2[] path_to_spline)
    {
        spline_points.AddRange(path_to_spline);
        MakeSpline(spline_points.ToArray(), loop);
        enemyLineColour = MTSTheme.getTheme().ui_normal;
    }

    void GrabCamera()
    {
        if (maincam == null)
        {
            maincam = Camera.main;
        }
    }

    /// <summary>
    /// Samples the curve at even fractions from 0 to 1 inclusive and returns each sample relative
    /// to the start point, so the first entry is always zero. Decimal steps keep the sum exact: a
    /// step of 0.25 gives progress 0, 0.25, 0.5, 0.75 and 1, which is five points, with the last
    /// one not lost to rounding. The step must be positive for the loop to end.
    /// </summary>
    public Vector2[] GetPathSegments(decimal percent_normalised_steps)
    {
        List<Vector2> ret = new List<Vector2>();
        Vector2 origin = GetPoint01(0);
        for (decimal progress = 0; progress <= 1; progress += percent_normalised_steps)
        {
            ret.Add(GetPoint01((float)progress) - origin);
        }
        return ret.ToArray();
    }

    public void LoopPath(bool loop)
    {
        // Rebuilds only when the flag actually changes.
        if (loop != this.loop)
            this.MakeSpline(spline_points.ToArray(), loop);
        this.loop = loop;
    }

    public void Draw()
    {
        // Projects the world points to screen pixels for this draw only.
        List<Vector2> pnts = spline_points.ConvertAll(element => (Vector2)Camera.main.WorldToScreenPoint(element));
        MakeSpline(pnts.ToArray(), loop);
        SetTextureScale(2);
        depth = 5;
        base.Draw();
        // Rebuilds from world points so later queries are in world units again.
        MakeSpline(spline_points.ToArray(), loop);
    }

    float WrapOrClampPixelDistance(float pixel_distance)
    {
        // Looped paths lose whole lengths until at most one length remains: with length 300, 750
        // becomes 450 and then 150. Open paths, and negative distances, pass through unchanged.
        while (loop && pixel_distance > GetLength())
            pixel_distance -= GetLength();
        return pixel_distance;
    }

    /// <summary>
    /// Previews the path between two distances along it, bent step by step by gravity, and draws it
    /// offset by root.
    /// </summary>
    public void DrawSectionOfInterest(Vector2 root, float pixel_start, float pixel_end, Vector2 initial_position, Vector2 initial_velocity)
    {
        // A zero velocity would divide by zero in the time step below.
        if (initial_velocity == Vector2.zero)
            return;

        // RotatePath below changes spline_points, so a copy is kept to restore them afterwards.
        List<Vector2> temp = new List<Vector2>(spline_points);
        partial_spline_points.Clear();

        int num_segments = 50;
        // Example: start 0 and end 500 give 10 pixels per segment; with a speed of 5, each step
        // spans a time of 2, doubling the gravity angle.
        float segment_pixel_length = (pixel_end - pixel_start) / num_segments;

        float vel_magnitude = initial_velocity.magnitude;
        Vector2 velocity_unit;
        velocity_unit = initial_velocity;

        float update_t_increment = segment_pixel_length / vel_magnitude;

        // Each pass samples the current point and the one a segment earlier, and uses their
        // difference as the direction. It then rotates the whole path about the current point, so
        // every later sample follows the bent curve.
        for (int i = 0; i < num_segments; ++i)
        {
            // give it the "prev_pos"
            Vector2 prev_pos = GetPoint(WrapOrClampPixelDistance(pixel_start + ((i * segment_pixel_length) - segment_pixel_length)));
            // grab the "next"
            Vector2 next_pos = GetPoint(WrapOrClampPixelDistance(pixel_start + (i * segment_pixel_length)));
            // draw it
            partial_spline_points.Add(next_pos);
            // update vel
            velocity_unit = next_pos - prev_pos;
            // calculate diff angle
            float diff_angle = GravityManager.GetGravityEffect(initial_position + next_pos, velocity_unit);
            // multiply by t
            diff_angle *= update_t_increment;
            // rotate new line
            if (diff_angle != 0)
                RotatePath(next_pos, diff_angle);
        }

        // Points are shifted by root before being projected to the screen.
        MakeSpline(partial_spline_points.ConvertAll(element => (Vector2)Camera.main.WorldToScreenPoint(element + root)).ToArray(), false);
        SetColor(enemyLineColour);
        SetTextureScale(2);
        depth = 5;
        base.Draw();
        
        // Puts back the unbent points and rebuilds the curve from them.
        spline_points.Clear();
        spline_points.AddRange(temp);

        MakeSpline(spline_points.ToArray(), loop);
        SetDistances();
    }

    public float GetLength()
    {
        // SetDistances first, so the length matches the points from the last MakeSpline.
        SetDistances();
        return base.GetLength();
    }

    public float GetLengthSP()
    {
        // Measures in screen pixels by rebuilding from projected points, then rebuilds in world
        // space before returning.
        MakeSpline(spline_points.ConvertAll(element => (Vector2)Camera.main.WorldToScreenPoint(element)).ToArray(), loop);
        SetDistances();
        float screen_space_length = base.GetLength();
        MakeSpline(spline_points.ToArray(), loop);
        SetDistances();
        return screen_space_length;
    }

    void RotatePathAroundPoint(Vector2 pivot, float z_angle)
    {
        for (int i = 0; i < spline_points.Count; ++i)
        {
            spline_points[i] = MTSVectorLineSpline.RotateAroundPoint(spline_points[i], pivot, z_angle);
        }
    }

    /// <summary>
    /// Rotates about Z in degrees: point (1,0) about pivot (0,0) by 90 gives (0,1).
    /// </summary>
    public static Vector2 RotateAroundPoint(Vector3 point, Vector3 pivot, float z_angle)
    {
        Quaternion q = Quaternion.Euler(0, 0, z_angle);
        Vector3 dir = point - pivot;
        dir = q * dir;
        dir += pivot;
        return dir;
    }

    public void RotatePath(Vector2 pivot, float z_angle)
    {
        // A zero angle skips the rebuild.
        if (z_angle != 0)
        {
            RotatePathAroundPoint(pivot, z_angle);
            MakeSpline(spline_points.ToArray(), loop);
        }
    }

    public void DestroyWhenGameObjectDies(GameObject go)
    {
        VectorManager.ObjectSetup(go, this, Visibility.None, Brightness.None);
    }

    public Vector2 GetNumPixelsThroughPath(float pixels)
    {
        // Same wrapping as WrapOrClampPixelDistance, then returns the point at that distance.
        if (loop)
        {
            while (pixels > GetLength())
                pixels -= GetLength();
        }
        return GetPoint(pixels);
    }
}
