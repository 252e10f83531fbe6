/*
 * Pooled explosion sprite that plays one of several sized animations and sounds. It is marked busy
 * while playing. The completion callback deactivates it and marks it free again, so the pool can
 * hand it out once more.
 */
using UnityEngine;

public class Explosion1Script : PoolableMonoBehaviour, IPoolableInit {

	tk2dSpriteAnimator anim;
	/// <summary>
	/// The pool reads this flag instead of activeSelf, so an instance counts as busy from Init
	/// until its animation ends.
	/// </summary>
	bool available = true;

	public bool isAvailable()
	{
		return available;
	}

	public void Init(Vector3 position, Quaternion rotation)
	{
		// The animator and completion hook are set up once, on the first Init. SetSize uses anim,
		// so Init must run first.
		if (anim == null)
		{
			anim = GetComponent<tk2dSpriteAnimator>();
			anim.AnimationCompleted = AnimOverDelegate;
		}
		t.position = position;
		t.rotation = rotation;
		// Detaching from any parent keeps the explosion where it was placed even if its former
		// parent moves or is destroyed.
		t.parent = null;
		available = false;
		go.SetActive(true);
	}

	void AnimOverDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		go.SetActive(false);
		available = true;
	}

	public void SetSize(ExplosionFactory.ExplosionType size)
	{
		switch(size) {
		case ExplosionFactory.ExplosionType.SMALL:
			anim.Play("ExplosionSmall");
			MTSSoundManager.instance.ExplosionSmall();
			break;
		// NORMAL shares the medium clip and sound.
		case ExplosionFactory.ExplosionType.NORMAL:
		case ExplosionFactory.ExplosionType.MEDIUM:
			anim.Play("ExplosionMedium");
			MTSSoundManager.instance.ExplosionMedium();
			break;
		case ExplosionFactory.ExplosionType.LARGE:
			anim.Play("ExplosionLarge");
			MTSSoundManager.instance.ExplosionLarge();
			break;
		case ExplosionFactory.ExplosionType.MASSIVE:
			anim.Play("ExplosionMassive");
			MTSSoundManager.instance.ExplosionMassive();
			break;
		}
	}
}
