using UnityEngine;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// A pooled gem or effect view: its object, transform and sprite.
	/// </summary>
	public class ItemView
	{
		public readonly GameObject GameObject;
		public readonly Transform Transform;
		public readonly tk2dSprite MainSprite;

		public ItemView (GameObject gameObject)
		{
			GameObject = gameObject;
			Transform = gameObject.transform;
			MainSprite = gameObject.GetComponentInChildren<tk2dSprite> (true);
		}
	}
}
