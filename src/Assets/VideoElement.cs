/*
 * Records and replays sprite motion. Each VideoElement appends, once per rendered frame, its
 * sprite collection, frame id, scale, position and rotation into a static movie keyed by
 * Time.frameCount, together with the camera position for that frame. PlayBack is a coroutine that
 * walks the frames in key order and reuses a pool of spawned sprites to show each frame's
 * elements. It hides the leftovers and destroys the pool at the end. The static playing flag stops
 * recording during playback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VideoElement : MonoBehaviour
{
	/// <summary>
	/// Shared by PlayBack; the last Awake to run sets it.
	/// </summary>
	static Camera cam;
	Transform trans;
	tk2dSprite sprite;
	/// <summary>
	/// FixedUpdate can run several times per rendered frame; this guard records only once per
	/// frame.
	/// </summary>
	int recordedFrame = -1;
	
	public class FrameList : List<FrameElement>
	{
		public Vector3 camera_position;
	}
	
	public class FrameElement
	{
		public tk2dSpriteCollectionData sprite_collection;
		public Vector3 position;
		public Quaternion rotation;
		public int sprite_frame;
		public Vector3 sprite_scale;
		public override string ToString ()
		{
			return string.Empty + position + "," + rotation + "," + sprite_collection + "," + sprite_frame;
		}
	}
	/// <summary>
	/// Sorted keys make playback run in recorded frame order.
	/// </summary>
	public static SortedDictionary <int, FrameList> movie = new SortedDictionary<int, FrameList> ();
	
	public static bool playing = false;
			
	public void Awake ()
	{
		cam = Camera.main;
		trans = transform;
		sprite = GetComponent<tk2dSprite> ();
	}
	
	public void FixedUpdate ()
	{
		if (playing || recordedFrame == Time.frameCount) return;
		recordedFrame = Time.frameCount;
		// The first element recorded in a frame creates that frame's list and captures the camera
		// position.
		if (!movie.ContainsKey (Time.frameCount))
		{
			movie[Time.frameCount] = new FrameList ();
			movie[Time.frameCount].camera_position = cam.transform.position;
		}
		FrameElement element = new FrameElement ();
		element.sprite_collection = sprite.Collection;
		element.sprite_frame = sprite.spriteId;
		element.position = trans.position;
		element.rotation = trans.rotation;
		element.sprite_scale = sprite.scale;
		movie[Time.frameCount].Add (element);
	}
	
	static tk2dSprite CreateNewSprite (FrameElement element)
	{
		GameObject go = new GameObject ();
		tk2dSprite s = go.AddComponent<tk2dSprite> ();
		// Built with sprite 0; PlaceSprite sets the real frame.
		s.SetSprite (element.sprite_collection, 0);
		s.scale = element.sprite_scale;
		s.Build ();
		return s;
	}
	
	static void PlaceSprite (FrameElement element, ref List<tk2dSprite> sprites, ref int sprite_index)
	{
		// The pool grows only when the index reaches its size. For example, a 3-element frame
		// after a 5-element one reuses 3 sprites and hides 2.
		if (sprite_index == sprites.Count)
		{
			sprites.Add (CreateNewSprite (element));
		}
		tk2dSprite s = sprites[sprite_index];
		s.renderer.enabled = true;
		
		s.scale = element.sprite_scale;
		s.SetSprite (element.sprite_collection, element.sprite_frame);
		
		Collider [] collds = s.GetComponents<Collider>();
		
		foreach (Collider cc in collds)
		{
			// Colliders are disabled so replayed sprites don't interact with the scene.
			cc.isTrigger = true;
			cc.enabled = false;
		}
		
		s.gameObject.transform.position = element.position;
		
		s.gameObject.transform.rotation = element.rotation;

		sprite_index++;
	}
	
	static void TurnOffRemainingSprites (ref List<tk2dSprite> sprites, ref int sprite_index)
	{
		for (int i = sprite_index; i < sprites.Count; i++)
		{
			sprites[i].renderer.enabled = false;
		}
	}
	
	public static IEnumerator PlayBack ()
	{
		playing = true;
		Debug.Log ("PLAYING MOVIE! (" + movie.Count + " Elements)");
		
		int sprite_index = 0;
		List<tk2dSprite> sprites = new List<tk2dSprite> ();
		foreach (KeyValuePair<int,FrameList> kvp in movie)
		{
			sprite_index = 0;
			FrameList frame_list = kvp.Value;
			
			cam.transform.position = frame_list.camera_position;
			foreach (FrameElement element in frame_list)
			{
				PlaceSprite (element, ref sprites, ref sprite_index);
			}
			TurnOffRemainingSprites (ref sprites, ref sprite_index);
			// Waits one frame, so each recorded frame is shown for one displayed frame.
			yield return 0;
		}
		
		foreach (tk2dSprite sprite in sprites)
		{
			Destroy (sprite.gameObject);
		}
		sprites.Clear ();
		Debug.Log ("MOVIE PLAYED!");
		
		playing = false;
		yield return 0;
	}
}
