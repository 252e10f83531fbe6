// Stand-in for iTween's iTweenPath editor component (not iTween's code): a named list of path nodes that
// src reads with GetComponents<iTweenPath>() on the "Paths" object.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>();
}
