// Stand-in for Vectrosity's VectorManager (not Vectrosity's code): ties a line's life to a GameObject.
using UnityEngine;

namespace Vectrosity
{
    public static class VectorManager
    {
        /// <summary>The line is destroyed together with the object (visibility and brightness effects are not drawn here).</summary>
        public static void ObjectSetup(GameObject go, VectorLine line, Visibility visibility, Brightness brightness)
        {
            line.SetOwner(go);
        }
    }
}
