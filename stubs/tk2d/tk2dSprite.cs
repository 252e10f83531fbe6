// Stand-in for 2D Toolkit's tk2dSprite, tk2dSlicedSprite and tk2dSpriteCollectionData (not 2D Toolkit's code):
// they record which sprite they show, their scale and dimensions; nothing is rendered.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour { }

[RequireComponent(typeof(MeshRenderer))]   // a 2D Toolkit sprite draws with its object's renderer
public class tk2dSprite : MonoBehaviour
{
    tk2dSpriteCollectionData collection;
    public int spriteId;
    public tk2dSpriteCollectionData Collection { get { return collection; } }

    public Vector3 scale = Vector3.one;

    /// <summary>Host: the sprite shown - the name given to SetSprite, or "collection name/id".</summary>
    public string HostSpriteName { get; private set; }

    public void SetSprite(string name)
    {
        HostSpriteName = name;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        spriteId = newSpriteId;
        HostSpriteName = (collection != null ? collection.name : "") + "/" + spriteId;
    }

    public void Build() { }  // rebuilds the sprite's mesh in 2D Toolkit; there is no mesh here
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dSlicedSprite : MonoBehaviour
{
    public Vector2 dimensions = new Vector2(50, 50);
}
