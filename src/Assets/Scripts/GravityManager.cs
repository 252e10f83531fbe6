/*
 * Keeps a static registry of gravity wells and sums their influence at a point. Only wells whose
 * radius covers the point, edge included, contribute. With no wells registered, results are 0 or
 * Vector2.zero. Adding a well also asks the object named "Ship" to refresh its tactical lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class GravityManager
{
	private static List<GravityWell> gravity_wells;

	public static void AddGravityWell(GravityWell gw)
	{
		if (gravity_wells == null)
		{
			gravity_wells = new List<GravityWell>();
		}
		// Adding the same well twice makes it count twice; Remove takes out one occurrence.
		gravity_wells.Add(gw);
		GameObject.Find("Ship").GetComponent<ShipThrust>().WeaponRequestsUpdateTacLines();
	}

	public static void RemoveGravityWell(GravityWell gw)
	{
		if (gravity_wells != null)
		{
			gravity_wells.Remove(gw);
		}
	}

	public static float GetGravityEffect(Vector2 current_position, Vector2 current_velocity)
	{
		float gravity_effect = 0f;
		if (gravity_wells != null)
		{
			foreach (GravityWell gw in gravity_wells)
			{
				// Distance is measured in x and y only, because the well's position is converted
				// to a Vector2.
				if (Vector2.Distance(current_position, gw.transform.position) <= gw.radius)
				{
					gravity_effect += gw.GetAngleOfEffect(current_position, current_velocity);
				}
			}
		}
		return gravity_effect;
	}

	public static Vector2 GetGravityPull(Vector2 current_position)
	{
		Vector2 gravity_pull = Vector2.zero;
		if (gravity_wells != null)
		{
			foreach (GravityWell gw in gravity_wells)
			{
				if (Vector2.Distance(current_position, gw.transform.position) <= gw.radius)
				{
					gravity_pull += gw.GetPullEffect(current_position);
				}
			}
		}
		return gravity_pull;
	}


}
