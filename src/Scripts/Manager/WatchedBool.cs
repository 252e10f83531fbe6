/*
 * A bool whose setter calls on_change only when the value actually changes. The constructor never
 * triggers it, because on_change is still null then.
 */
using UnityEngine;

public class WatchedBool {
	private bool _Value;
		
	public delegate void ChangeCallback ();
	public ChangeCallback on_change;
		
	public WatchedBool( bool value) {
		this.Value = value;
	}

	public bool Value
	{
		get { 
			return _Value;
		}
		set { 
				
			bool oldValue = _Value;
			this._Value = value;
				
			if( oldValue != value && on_change != null ) {
				Debug.Log("Watched Bool Changed!");
				on_change();
			}
		}
	}
}
