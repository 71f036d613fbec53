/*
 * Serializable style record that pairs an item group, effect or prop with its sprite, background,
 * color, animation and sound names, scale and mana type.
 */
using UnityEngine;
using System;
using GameModel;

namespace Assets.Scripts.Model
{
	[Serializable]
	public class GameStyleItem
	{
		public GameStyle GameStyle;
		public int GroupId;
		public EffectType EffectType;
		public PropType PropType;
		public string Sprite;
		public string Background;
		public Color Color;
		public string AnimationIdle;
		public string AnimationExplode;
		public string AnimationBlock;
		public float Scale;
		public string SoundExplode;
		public string SoundBlock;
		public ManaType ManaType;
	}
}
