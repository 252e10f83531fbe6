/*
 * Pooled objects are reinitialized at a pose and report availability.
 */
using UnityEngine;

public interface IPoolableInit
{
    void Init(Vector3 position, Quaternion rotation);
    bool isAvailable();
}
