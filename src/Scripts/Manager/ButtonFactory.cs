/*
 * Fetches an MTSButton from ObjectPoolFactory.Get under the name "MTSButton" at the given position
 * and rotation.
 */
using UnityEngine;

public class ButtonFactory : ObjectPoolFactory<MTSButton> {
	public static MTSButton GetButton( Vector3 position, Quaternion rotation )
    {
        return ObjectPoolFactory<MTSButton>.Get( "MTSButton", position, rotation );
    }
}
