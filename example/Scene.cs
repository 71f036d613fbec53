using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds the game's scene in code, as Unity would load it: one inactive object holding
    /// MainModel and its bindings, filled, then activated. Art is placeholder names only.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Each name must be an EffectType member, since it goes through Enum.Parse. The sprite
        /// "Effect " + name is what Host.EffectLetter reads.
        /// </summary>
        private static readonly string[] Effects = { "NineCells", "Horizontal", "Vertical", "BothLines", "HyperColor" };

        /// <summary>
        /// Each id is its own group and clip name. The style sounds and spider sounds below refer
        /// to these ids.
        /// </summary>
        private static readonly string[] SoundIds =
        {
            "Button", "Skull Wipe", "Ice Wipe", "Lock Wipe", "PropRespawn", "Move Forward", "Move Back", "Item Fall",
            "Item Wipe", "Combo", "Hyper Effect", "Vertical Effect", "Horizontal Effect", "Nine Cells Effect",
            "Spider Explode", "Spider Block"
        };

        /// <summary>
        /// Prefabs sit under an inactive root so the templates themselves never run.
        /// </summary>
        private static GameObject prefabs;

        public static GameObject Main { get; private set; }

        public static GameObject Ui { get; private set; }

        /// <summary>
        /// Builds and activates the scene, after destroying one built before.
        /// </summary>
        public static GameObject Build(bool screenshots)
        {
            // A rebuild destroys the previous Main and prefabs before the engine is reset.
            if (Main)
            {
                UnityEngine.Object.Destroy(Main);
                UnityEngine.Object.Destroy(prefabs);
            }
            Engine.Reset();

            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Main = new GameObject("Main");
            // Main stays inactive while it is filled, so its components see complete bindings when
            // it is activated at the end.
            Main.SetActive(false);

            var model = Main.AddComponent<MainModel>();
            model.Menu = Main.AddComponent<MenuBinding>();
            model.ItemSetup = Main.AddComponent<ItemSetup>();
            model.Map = Main.AddComponent<GameMapModel>();
            model.Sounds = Main.AddComponent<Sounds>();
            // Program looks this component up to drive screenshot mode.
            if (screenshots)
            {
                Main.AddComponent<CutSceneManager>();
            }

            FillItemSetup(model.ItemSetup);
            FillSounds(model.Sounds);
            var ui = Ui = Child(Main, "UI");
            model.Menu.MainMenu = Bind<MainMenuBinding>(ui);
            model.Menu.GameMenu = Bind<GameMenuBinding>(ui);
            model.Menu.MapMenu = Bind<MapMenuBinding>(ui);
            model.Menu.TutorialMenu = Bind<TutorialMenuBinding>(ui);
            model.Menu.MapMenu.ButtonLevelOffset = new Vector2(1f, 1f);

            model.MainCamera = Child(Main, "MainCamera").AddComponent<Camera>();
            // The main camera sits back from the z = 0 plane that GetWorldPos projects onto.
            model.MainCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
            model.BackgroundCamera = Child(Main, "BackgroundCamera").AddComponent<Camera>();
            model.InterfaceCamera = Child(Main, "InterfaceCamera").AddComponent<Camera>();
            model.PlayField = Child(Main, "PlayField");
            model.Selection = Sprite(Child(model.PlayField, "Selection"), "Selection");
            model.Hint = Sprite(Child(model.PlayField, "Hint"), "Hint").transform;
            model.GrayGolem = Child(Main, "GrayGolem").AddComponent<tk2dSpriteAnimator>();
            model.RedGolem = Child(Main, "RedGolem").AddComponent<tk2dSpriteAnimator>();
            model.BlueGolem = Child(Main, "BlueGolem").AddComponent<tk2dSpriteAnimator>();
            model.ManaGrayPool = ManaPool("ManaGray");
            model.ManaRedPool = ManaPool("ManaRed");
            model.ManaBluePool = ManaPool("ManaBlue");
            model.ItemWipePool = AnimationPool("ItemWipe", 64, EffectType.None, PropType.None);
            AnimationPool("NineCellsMagic", 8, EffectType.NineCells, PropType.None);
            AnimationPool("HorizontalMagic", 8, EffectType.Horizontal, PropType.None);
            AnimationPool("VerticalMagic", 8, EffectType.Vertical, PropType.None);
            AnimationPool("BlockWipe", 16, EffectType.None, PropType.Block);
            AnimationPool("LockWipe", 16, EffectType.None, PropType.Lock);
            AnimationPool("SkullWipe", 16, EffectType.None, PropType.Skull);

            Main.SetActive(true);
            return Main;
        }

        private static void FillItemSetup(ItemSetup setup)
        {
            var mana = new[] { ManaType.Gray, ManaType.Red, ManaType.Blue };
            var items = new List<GameStyleItem>();
            for (var group = 1; group <= 6; group++)
            {
                // Six gem groups cycle the mana Gray, Red, Blue, so group 4 is Gray and group 5 is
                // Red. "Gem N" is the name Host.Board parses.
                items.Add(new GameStyleItem { GameStyle = GameStyle.Gems, GroupId = group, Sprite = "Gem " + group, Color = Color.white, Scale = 1f, ManaType = mana[(group - 1) % 3] });
            }
            setup.Items = items.ToArray();

            var effects = new List<GameStyleItem>();
            foreach (var effect in Effects)
            {
                effects.Add(new GameStyleItem { GameStyle = GameStyle.Gems, EffectType = (EffectType)Enum.Parse(typeof(EffectType), effect), Sprite = "Effect " + effect, Color = Color.white, Scale = 1f });
            }
            setup.Effects = effects.ToArray();

            var props = new List<GameStyleItem>();
            foreach (PropType prop in new[] { PropType.Block, PropType.Lock, PropType.Skull, PropType.Shield, PropType.Hole })
            {
                // Prop sprites take the enum name, and Host prints its first letter.
                props.Add(new GameStyleItem { GameStyle = GameStyle.Gems, PropType = prop, Sprite = prop.ToString(), Color = Color.white, Scale = 1f });
            }
            // The spider has no sprite name here. Its prefab gets the "Spider" sprite below.
            props.Add(new GameStyleItem
            {
                GameStyle = GameStyle.Gems, PropType = PropType.Spider, Color = Color.white, Scale = 1f, AnimationIdle = "Spider Idle",
                AnimationExplode = "Spider Explode", AnimationBlock = "Spider Block", SoundExplode = "Spider Explode", SoundBlock = "Spider Block"
            });
            setup.Props = props.ToArray();

            setup.GameStyles = new[]
            {
                new GameStyleSpecific
                {
                    GameStyle = GameStyle.Gems, MoveForwardSound = "Move Forward", MoveBackSound = "Move Back", ItemFallSound = "Item Fall",
                    ItemWipeSound = "Item Wipe", ComboSound = "Combo", HyperEffectSound = "Hyper Effect", VerticalEffectSound = "Vertical Effect",
                    HorizontalEffectSound = "Horizontal Effect", NineCellsEffectSound = "Nine Cells Effect"
                }
            };

            setup.ItemPrefab = Prefab("Gem");
            setup.EffectPrefab = Prefab("Effect");
            setup.SlotPrefab = Prefab("Slot");
            Sprite(setup.SlotPrefab, "Slot");
            setup.StaticPropPrefab = Prefab("StaticProp");
            Child(setup.StaticPropPrefab, "Front").AddComponent<tk2dSprite>();
            Child(setup.StaticPropPrefab, "Back").AddComponent<tk2dSprite>();
            setup.DynamicPropPrefab = Prefab("Spider");
            Sprite(setup.DynamicPropPrefab, "Spider");
            setup.DynamicPropPrefab.AddComponent<tk2dSpriteAnimator>();
        }

        private static void FillSounds(Sounds sounds)
        {
            var bindings = new List<SoundBinding>();
            foreach (var id in SoundIds)
            {
                bindings.Add(new SoundBinding { Id = id, Group = id, Clip = new AudioClip { name = id } });
            }
            sounds.SoundBinding = bindings.ToArray();
            sounds.Music = new AudioClip { name = "Music" };
        }

        /// <summary>
        /// A binding with every field a blank object named after it, placed in the panel declared
        /// before it; a power's highlight inside its button.
        /// </summary>
        private static T Bind<T>(GameObject ui) where T : new()
        {
            var binding = new T();
            var parent = ui;
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // NonSerialized fields are left unset.
                if (field.IsDefined(typeof(NonSerializedAttribute)))
                {
                    continue;
                }
                var name = field.Name;
                // Panel fields go under UI and become the parent for the fields after them.
                // ButtonTwitter goes under the object named "Panel". Everything else goes under
                // the latest panel.
                var holder = name.StartsWith("Panel") ? ui : name == "ButtonTwitter" ? Find(ui, "Panel") : parent;
                if (name.StartsWith("HighlightPower"))
                {
                    // A HighlightPowerX goes inside ButtonPowerX, so that button must be bound
                    // earlier in the same panel.
                    holder = Find(parent, "Button" + name.Substring("Highlight".Length));
                }
                if (field.FieldType == typeof(GameObject))
                {
                    // The level button template is built among the prefabs, not under the UI.
                    var go = name == "ButtonLevelPrefab" ? LevelButtonPrefab() : Child(holder, name);
                    if (name.StartsWith("Panel"))
                    {
                        parent = go;
                    }
                    field.SetValue(binding, go);
                }
                else if (field.FieldType == typeof(GameObject[]))
                {
                    // ButtonSelectChapter gets nine buttons, each with Completed and Lock
                    // children. Other arrays get three, named "Name 1" to "Name N".
                    var count = name == "ButtonSelectChapter" ? 9 : 3;
                    var array = new GameObject[count];
                    for (var i = 0; i < count; i++)
                    {
                        array[i] = Child(holder, name + " " + (i + 1));
                        if (count == 9)
                        {
                            Child(array[i], "Completed");
                            Child(array[i], "Lock");
                        }
                    }
                    field.SetValue(binding, array);
                }
                else if (field.FieldType == typeof(UISprite[]))
                {
                    // StarsBest gets three sprites and other sprite arrays get two.
                    var array = new UISprite[name == "StarsBest" ? 3 : 2];
                    for (var i = 0; i < array.Length; i++)
                    {
                        array[i] = Child(holder, name + " " + (i + 1)).AddComponent<UISprite>();
                    }
                    field.SetValue(binding, array);
                }
                else if (field.FieldType == typeof(Transform))
                {
                    field.SetValue(binding, Child(holder, name).transform);
                }
                else if (typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    var go = Child(holder, name);
                    // The field type is known only at run time, so the generic AddComponent is
                    // called through reflection.
                    var component = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(field.FieldType).Invoke(go, null);
                    var bar = component as UIProgressBar;
                    if (bar != null)
                    {
                        // StartPlayingState reads this Foreground's width for the star markers.
                        bar.foregroundWidget = Child(go, "Foreground").AddComponent<UIWidget>();
                    }
                    field.SetValue(binding, component);
                }
            }
            return binding;
        }

        private static GameObject LevelButtonPrefab()
        {
            var button = Prefab("ButtonLevel");
            button.AddComponent<UILabel>();
            button.AddComponent<UIDragScrollView>();
            // Host.Describe lists the stars and lock as the button's marks.
            for (var i = 1; i <= 3; i++)
            {
                Child(button, "Star " + i);
            }
            Child(button, "Lock");
            return button;
        }

        private static SpritePool ManaPool(string name)
        {
            var pool = Child(Main, name + "Pool").AddComponent<SpritePool>();
            pool.SpriteObject = Prefab(name);
            pool.SpriteObject.AddComponent<tk2dSprite>();
            pool.SpriteName = name;
            pool.InstanceCount = 16;
            return pool;
        }

        private static AnimatedSpritePool AnimationPool(string name, int count, EffectType effectType, PropType propType)
        {
            var pool = Child(Main, name + "Pool").AddComponent<AnimatedSpritePool>();
            pool.SpriteObject = Prefab(name);
            pool.SpriteObject.AddComponent<tk2dSprite>();
            pool.SpriteObject.AddComponent<tk2dSpriteAnimator>();
            pool.SpriteName = name;
            pool.AnimationName = name;
            pool.InstanceCount = count;
            pool.EffectType = effectType;
            pool.PropType = propType;
            return pool;
        }

        private static GameObject Prefab(string name)
        {
            var prefab = Child(prefabs, name);
            // Only Gem and Effect prefabs get a sprite here. Callers add the others.
            if (name == "Gem" || name == "Effect")
            {
                prefab.AddComponent<tk2dSprite>();
            }
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // With worldPositionStays false, each child starts at its parent's local origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static tk2dSprite Sprite(GameObject go, string name)
        {
            var sprite = go.AddComponent<tk2dSprite>();
            sprite.SetSprite(name);
            return sprite;
        }

        /// <summary>
        /// Only direct children are searched, and null comes back when none matches.
        /// </summary>
        private static GameObject Find(GameObject parent, string name)
        {
            foreach (Transform child in parent.transform)
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }
            }
            return null;
        }
    }
}
