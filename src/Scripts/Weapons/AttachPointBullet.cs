/*
 * Fires enemy bullets from this object's position and rotation on a repeating timetable, once the
 * parent's renderer first becomes visible.
 */
using UnityEngine;
using System.Collections;

public class AttachPointBullet : MonoBehaviour {

    public float[] pattern;
    public float bulletPixelsPerSecond = 1;

    void Start() {
        StartCoroutine(FiringPattern());
    }

    IEnumerator FiringPattern() {
        Transform t = transform;
        Transform p_transform = t.parent;

        while (!p_transform.renderer.isVisible) {
            yield return null;
        }

        // An empty pattern ends the coroutine without firing. Otherwise each entry is a delay in
        // seconds before one shot, and the list repeats forever.
        while (pattern.Length > 0) {
            for (int i = 0; i < pattern.Length; i++) {
                yield return new WaitForSeconds(pattern[i]);
                BaddieBulletFactory.GetBullet(bulletPixelsPerSecond,t.position,t.rotation,BaddieBulletFactory.BulletType.NORMAL,ExplosionFactory.ExplosionType.SMALL);
            }
        }
    }
}
