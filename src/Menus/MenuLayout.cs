using UnityEngine;

// Base of every menu of MTSButtons: a component on its own game object whose
// position (a world point) is where the menu is laid out.
public class MenuLayout : MonoBehaviour {

	public static T CreateMenu<T>() where T : MenuLayout
	{
		GameObject menu_go = new GameObject(typeof(T).Name);
		return menu_go.AddComponent<T>();
	}

	public virtual void SetPosition(Vector3 position)
	{
		transform.position = position;
	}

	public virtual void Show()
	{
	}

	public virtual void Hide()
	{
	}

	// Gives the menu's buttons back to their pool.
	public virtual void Close()
	{
	}

	public void Destroy()
	{
		Close();
		Object.Destroy(gameObject);
	}
}
