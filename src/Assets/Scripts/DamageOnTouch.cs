/*
 * Sends ApplyDamage(1.0) to whatever touches this object, on first contact and every physics step
 * contact lasts.
 */
using UnityEngine;

public class DamageOnTouch : MonoBehaviour {
    void OnCollisionEnter2D(Collision2D collision) {
        collision.gameObject.SendMessage("ApplyDamage", 1.0f, SendMessageOptions.DontRequireReceiver);
    }

    void OnCollisionStay2D(Collision2D collision) {
        collision.gameObject.SendMessage("ApplyDamage", 1.0f, SendMessageOptions.DontRequireReceiver);
    }

}
