/*
 * Builds the object pools and the grid of slots the game needs, spreading the work over several
 * frames while the loading panel is shown, then moves on to the main menu. PostInitialize creates
 * the empty pools on MainModel and starts one coroutine per view pool and one for the slots. It
 * collects the animation pools at once and starts each one's own Initialize coroutine. Each of
 * those five coroutines sets its ready flag when it finishes, and Update polls the flags plus
 * IsReady on every animation and mana pool, switching to MainMenuState only when all report ready.
 */
using System.Collections;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class InitializePoolsState : GameState
    {
        /// <summary>
        /// Every AnimatedSpritePool under MainModel, assigned synchronously in PostInitialize
        /// rather than in a coroutine, so Update can walk it to check readiness.
        /// </summary>
        private AnimatedSpritePool[] animationPools;

        /// <summary>
        /// Each flag becomes true at the end of its coroutine and is never reset; Update waits for
        /// all five.
        /// </summary>
        private bool itemViewReady;
        private bool effectViewReady;
        private bool staticPropViewReady;
        private bool dynamicPropViewReady;
        private bool slotsReady;

        public override void PostInitialize()
        {
            MainModel model = MainModel.Instance;

            // Disable the user interface
            model.Menu.HideAll();
            model.Menu.MainMenu.PanelLoading.SetActive(true);
            model.PlayField.SetActive(false);

            // Pool of ItemViews
            model.ItemPool = new ArrayStack<ItemView>(Constants.ItemPoolSize);
            model.StartCoroutine(InitializeItemViewPool());

            // Pool of magic effect views
            model.EffectPool = new ArrayStack<ItemView>(Constants.EffectPoolSize);
            model.StartCoroutine(InitializeEffectViewPool());

            // Pool of static prop views
            model.StaticPropPool = new ArrayStack<StaticPropView>(Constants.StaticPropPoolSize);
            model.StartCoroutine(InitializeStaticPropViewPool());

            // Pool of dynamic prop views
            model.DynamicPropPool = new ArrayStack<DynamicPropView>(Constants.DynamicPropPoolSize);
            model.StartCoroutine(InitializeDynamicPropViewPool());

            // Both maps must exist before InitializeAnimationPools, which adds into them.
            model.MapMagicPools = new System.Collections.Generic.Dictionary<GameModel.EffectType, AnimatedSpritePool>();
            model.MapPropPools = new System.Collections.Generic.Dictionary<GameModel.PropType, AnimatedSpritePool>();
            InitializeAnimationPools();

            // Slots
            model.StartCoroutine(CreateSlots());

            // Mana animations
            model.StartCoroutine(model.ManaGrayPool.Initialize());
            model.StartCoroutine(model.ManaRedPool.Initialize());
            model.StartCoroutine(model.ManaBluePool.Initialize());
        }

        /// <summary>
        /// Instantiates one slot per grid cell, storing them row-major so cell (x, y) is at y *
        /// GridWidth + x; with a width of 8, cell (3, 2) lands at index 19.
        /// </summary>
        private IEnumerator CreateSlots()
        {
            // StartCoroutine runs a coroutine up to its first yield immediately, so this yield
            // moves all the work to the next frame and lets PostInitialize return first; the other
            // pool coroutines open the same way.
            yield return null;
            MainModel model = MainModel.Instance;
            model.Slots = new GameObject[Constants.GridWidth * Constants.GridHeight];
            for (int y = 0; y < Constants.GridHeight; y++)
            {
                for (int x = 0; x < Constants.GridWidth; x++)
                {
                    GameObject slot = (GameObject)GameObject.Instantiate(
                                        model.ItemSetup.SlotPrefab,
                                        GridModel.WorldPos(x, y),
                                        Quaternion.identity);
                    model.Slots[y * Constants.GridWidth + x] = slot;
                    slot.hideFlags |= HideFlags.HideInHierarchy;
                    // Passing false makes the position given to Instantiate the slot's local
                    // position under the play field instead of a world position.
                    slot.transform.SetParent(model.PlayField.transform, false);
                }
                // Yielding after each row limits one frame's cost to GridWidth instantiations.
                yield return null;
            }
            slotsReady = true;
        }

        /// <summary>
        /// Registers each pool under its effect type and its prop type, skipping None, so a pool
        /// with both set appears in both maps. Dictionary.Add throws if two pools share a type,
        /// which would end the loop before the remaining pools start initializing.
        /// </summary>
        private void InitializeAnimationPools()
        {
            MainModel model = MainModel.Instance;

            animationPools = model.GetComponentsInChildren<AnimatedSpritePool>();
            foreach (AnimatedSpritePool animationPool in animationPools)
            {
                if (animationPool.EffectType != GameModel.EffectType.None)
                {
                    model.MapMagicPools.Add(animationPool.EffectType, animationPool);
                }
                if (animationPool.PropType != GameModel.PropType.None)
                {
                    model.MapPropPools.Add(animationPool.PropType, animationPool);
                }
                model.StartCoroutine(animationPool.Initialize());
            }
        }

        /// <summary>
        /// Creates ItemPoolSize hidden, inactive item views under the play field, yielding after
        /// every tenth; with a size of 25 it yields after items 10 and 20 and builds the last 5 in
        /// a third pass. The other three view pools follow the same pattern with their own prefab,
        /// size and view type.
        /// </summary>
        private IEnumerator InitializeItemViewPool()
        {
            yield return null;
            MainModel mainModel = MainModel.Instance;
            for (int i = 0; i < Constants.ItemPoolSize; i++)
            {
                GameObject view = (GameObject)GameObject.Instantiate(mainModel.ItemSetup.ItemPrefab);
                view.transform.parent = mainModel.PlayField.transform;
                view.SetActive(false);
                view.hideFlags = HideFlags.HideInHierarchy;
                mainModel.ItemPool.Push(new ItemView(view));
                if ((i + 1) % 10 == 0)
                {
                    yield return null;
                }
            }
            itemViewReady = true;
        }

        private IEnumerator InitializeEffectViewPool()
        {
            yield return null;
            MainModel mainModel = MainModel.Instance;
            for (int i = 0; i < Constants.EffectPoolSize; i++)
            {
                GameObject view = (GameObject)GameObject.Instantiate(mainModel.ItemSetup.EffectPrefab);
                view.transform.parent = mainModel.PlayField.transform;
                view.SetActive(false);
                view.hideFlags = HideFlags.HideInHierarchy;
                mainModel.EffectPool.Push(new ItemView(view));
                if ((i + 1) % 10 == 0)
                {
                    yield return null;
                }
            }
            effectViewReady = true;
        }

        private IEnumerator InitializeStaticPropViewPool()
        {
            yield return null;
            MainModel mainModel = MainModel.Instance;
            for (int i = 0; i < Constants.StaticPropPoolSize; i++)
            {
                GameObject view = (GameObject)GameObject.Instantiate(mainModel.ItemSetup.StaticPropPrefab);
                view.transform.parent = mainModel.PlayField.transform;
                view.SetActive(false);
                view.hideFlags = HideFlags.HideInHierarchy;
                mainModel.StaticPropPool.Push(new StaticPropView(view));
                if ((i + 1) % 10 == 0)
                {
                    yield return null;
                }
            }
            staticPropViewReady = true;
        }

        private IEnumerator InitializeDynamicPropViewPool()
        {
            yield return null;
            MainModel mainModel = MainModel.Instance;
            for (int i = 0; i < Constants.DynamicPropPoolSize; i++)
            {
                GameObject view = (GameObject)GameObject.Instantiate(mainModel.ItemSetup.DynamicPropPrefab);
                view.transform.parent = mainModel.PlayField.transform;
                view.SetActive(false);
                view.hideFlags = HideFlags.HideInHierarchy;
                mainModel.DynamicPropPool.Push(new DynamicPropView(view));
                if ((i + 1) % 10 == 0)
                {
                    yield return null;
                }
            }
            dynamicPropViewReady = true;
        }

        /// <summary>
        /// Polled every frame; each early return leaves this state in place to try again next
        /// frame. SetState runs only once the flags, every animation pool and all three mana pools
        /// are ready.
        /// </summary>
        public override void Update(float deltaTime)
        {
            MainModel model = MainModel.Instance;
            if (!effectViewReady ||
                !itemViewReady ||
                !staticPropViewReady ||
                !dynamicPropViewReady ||
                !slotsReady)
            {
                return;
            }
            for (int i = 0; i < animationPools.Length; i++)
            {
                if (!animationPools[i].IsReady)
                {
                    return;
                }
            }
            if (!model.ManaGrayPool.IsReady || !model.ManaRedPool.IsReady || !model.ManaBluePool.IsReady)
            {
                return;
            }
            model.SetState(new MainMenuState());
        }
    }
}
