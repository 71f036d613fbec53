/*
 * MonoBehaviour filled in the inspector with style tables for items, props, effects and game
 * styles, plus the prefabs used to build items, slots, effects and props.
 */
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemSetup : MonoBehaviour
	{
		public GameStyleItem[] Items;
		public GameStyleItem[] Props;
		public GameStyleItem[] Effects;

		public GameStyleSpecific[] GameStyles;

		public GameObject ItemPrefab;
		public GameObject SlotPrefab;
		public GameObject EffectPrefab;
		public GameObject StaticPropPrefab;
		public GameObject DynamicPropPrefab;
	}
}
