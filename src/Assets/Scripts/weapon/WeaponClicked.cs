/*
 * Weapon selection button: a click while available asks the ship to switch to the weapon component
 * whose GetName matches weaponName, then starts a cooldown. During the cooldown, Update
 * accumulates time and scales the button from 0.5 back to 1 as a progress bar, reactivating once
 * cooldownTime is reached.
 */
using UnityEngine;

public class WeaponClicked : MonoBehaviour {

	public GameObject ship; //set this in the inspector
	public string weaponName;
	public string displayName = "NO NAME SET";
	public float cooldownTime = 20f; //in seconds
	
	private float currentCooldownTime = 0.0f;
	private bool available = true;
	
	// Use this for initialization
	void Start () {
		SetText(displayName);
	}

	void SetText (string text)
	{
	}
	
	void SetCooldownBar (float level)
	{
		// Level 0 gives scale 0.5, level 0.5 gives 0.75 and level 1 gives 1.
		transform.localScale = new Vector3(0.5f + level / 2, 0.5f + level / 2, 0.5f + level / 2);
	}
	
	void Clicked () {
		Debug.Log("Weapon clicked on!");
		
		if (available)
		{
			// Array.Find yields null when no component matches, and that null is what ChangeWeapon
			// receives.
			ship.SendMessage("ChangeWeapon", System.Array.Find(ship.GetComponents<Component>(), c => c is IShipWeapon && ((IShipWeapon)c).GetName() == weaponName));
			Deactivate();
		}
	}
	
	void Update ()
	{
		if (!available)
		{	
			currentCooldownTime += Time.deltaTime;
			SetCooldownBar(currentCooldownTime / cooldownTime);
			if (currentCooldownTime >= cooldownTime)
			{
				Activate();
			}
		}
	}
	
	void Deactivate ()
	{
		available = false;
		SetText("COOLDOWN");
		// The next Update overrides this scale through SetCooldownBar.
		transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
	}
	
	void Activate ()
	{
		available = true;
		currentCooldownTime = 0.0f;
		SetCooldownBar(1.0f);
		SetText(displayName);
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	}
}
