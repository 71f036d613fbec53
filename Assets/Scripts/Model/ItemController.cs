/*
 * Runtime model of one grid item. It holds the item's group, cell, effect and pooled views, and
 * hands behaviour to its current ItemState. Update advances that state each frame and pulses the
 * effect overlay. States move the item through MoveTo or SetViewPosition, both of which keep the
 * overlay at its offset from the main view. The constructor puts every controller in
 * ItemInitialState, so IsBusy and IsSerializable have a state to ask from the start.
 */
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemController
	{
		public readonly GridModel Grid;
		public Vector2 Position;
		public ItemView View;
		public ItemView EffectView;
		public int GroupId;
		public int X;
		public int Y;
		public bool IsSwapped;
		public bool IsMatched;
		public EffectType Effect;
		public readonly GameContext Context;

		public ItemController (int groupId, GridModel grid, GameContext context)
		{
			GroupId = groupId;
			Context = context;
			Grid = grid;
			SetState (new ItemInitialState (this));
		}

		private ItemState state;

		public bool IsBusy
		{
			get { return state.IsBusy; }
		}

		public bool IsSerializable
		{
			get { return state.IsSerializable; }
		}

		public void Update (float deltaTime, float time)
		{
			if (state != null) {
				state.Update (deltaTime);
			}

			if (EffectView != null) {
				Transform transform = EffectView.Transform;
				// The scale rises from 0.9 to 1.0 over half a second and falls back over the next
				// half, because PingPong(time/5, 0.1) cycles once per second.
				float scale = 0.9f + Mathf.PingPong (time / 5f, 0.1f);
				transform.localScale = new Vector3 (scale, scale, scale);
			}
		}

		/// <summary>
		/// Moves at most deltaTime*velocity toward the destination and reports arrival. MoveTowards
		/// returns the exact target once it is within reach, so the equality test is reliable.
		/// Requires View to be attached.
		/// </summary>
		public bool MoveTo (float deltaTime, Vector2 destination, float velocity)
		{
			Position = Vector2.MoveTowards (Position, destination, deltaTime * velocity);
			View.Transform.localPosition = Position;
			if (EffectView != null)
				EffectView.Transform.localPosition = Position + EffectPosition (Effect);
			return Position == destination;
		}

		public void SetViewPosition (Vector2 pos)
		{
			View.Transform.localPosition = pos;
			if (EffectView != null)
				EffectView.Transform.localPosition = pos + EffectPosition (Effect);
		}

		public void SetState (ItemState newState)
		{
			// The field is passed by reference so the helper can replace it.
			GenericState.SwitchState (ref state, newState);
		}

		public void AttachView (ItemView view)
		{
			View = view;
			// The sprite comes from the group's style; the view's active flag is not changed here.
			view.MainSprite.SetSprite (Context.MapItemStyles [GroupId].Sprite);
		}

		public void AttachEffectView (ItemView view)
		{
			EffectView = view;
			EffectView.MainSprite.SetSprite (Context.MapEffectStyles [Effect].Sprite);
		}

		/// <summary>
		/// Returns the same corner offset whatever the effect type.
		/// </summary>
		public static Vector2 EffectPosition (EffectType effectType)
		{
			return new Vector2 (0.15f, -0.15f);
		}

		public static Vector2 PropPosition (PropType propType)
		{
			// Skulls and spiders sit at fixed corner offsets; every other prop is centred.
			switch (propType) {
			case PropType.Skull:
				return new Vector2 (0.12f, 0.12f);
			case PropType.Spider:
				return new Vector2 (-0.075f, -0.06f);
			default:
				return Vector2.zero;
			}
		}
	}
}
