/*
 * Tile flip and rotation flags sit in bits 24 to 26, alongside an interface for force-rebuilding
 * sprite collection users.
 */
using UnityEngine;

[System.Flags]
public enum tk2dTileFlags
{
	None = 0,		// must be 0

	FlipX = 1<<24,
	FlipY = 1<<25,
	Rot90 = 1<<26,
}

namespace tk2dRuntime
{
	public interface ISpriteCollectionForceBuild
	{
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		void ForceBuild();
	}
}
