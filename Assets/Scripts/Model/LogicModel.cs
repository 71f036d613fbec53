/*
 * Runs two small per-frame state machines for the game board. The first spends coins on a power
 * that fires three random clearing effects. The second fades a pooled static prop into its grid
 * cell. PowerController starts inactive, and Activate moves it to an applying state that marks the
 * grid busy; that state's Update issues one effect per 0.2 seconds of accumulated time until three
 * have fired, then marks the grid ready and goes back to inactive. StaticPropController takes a
 * StaticPropView from the shared pool, styles it by prop type, and stays in the grid's update list
 * only while its half-second fade runs.
 */
namespace Assets.Scripts.Model
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;
    using Assets.Scripts.Runtime;

    using GameModel;

    using UnityEngine;

    /// <summary>
    /// Callers call Update every frame and Activate on input. Both are forwarded to the current
    /// state, so Activate only does something while inactive, because ApplyState does not override
    /// it.
    /// </summary>
    public class PowerController
    {
        private readonly GameContext context;
        private readonly EffectType effectType;
        private readonly int cost;
        /// <summary>
        /// The states replace this themselves. InactiveState swaps in an ApplyState on a paid or
        /// free activation, and ApplyState swaps an InactiveState back in after its third effect.
        /// </summary>
        private State state;

        public PowerController(GameContext context, EffectType effectType, int cost)
        {
            this.context = context;
            this.effectType = effectType;
            this.cost = cost;
            this.state = new InactiveState(this);
        }

        public void Update(float deltaTime)
        {
            if (this.state != null)
            {
                this.state.Update(deltaTime);
            }
        }

        public void Activate()
        {
            if (this.state != null)
            {
                this.state.Activate();
            }
        }

        private abstract class State
        {
            protected readonly PowerController controller;

            protected State(PowerController controller)
            {
                this.controller = controller;
            }

            public virtual void Update(float deltaTime)
            {
            }

            public virtual void Activate()
            {
            }
        }

        private class InactiveState : State
        {
            public InactiveState(PowerController controller)
                : base(controller)
            {
            }

            /// <summary>
            /// The power goes ahead when the player has at least cost coins, or when the tutorial
            /// reports it free despite too few coins. Example: with cost 50 and 40 coins and no
            /// free power, it returns here; with 50 coins it proceeds.
            /// </summary>
            public override void Activate()
            {
                if (this.controller.context.Player.Coins < this.controller.cost && !TutorialController.IsPowerFree(this.controller.context, this.controller.effectType))
                {
                    return;
                }

                // The ApplyState constructor runs on this line, so the coin charge and the busy
                // mark happen before the tutorial is told the power was used.
                this.controller.state = new ApplyState(this.controller);
                TutorialController.OnPowerActivated(this.controller.context, this.controller.effectType);
            }
        }

        private class ApplyState : State
        {
            /// <summary>
            /// effectCount counts issued effects and stops at three; effectTime holds frame time
            /// not yet spent, carried from one Update to the next.
            /// </summary>
            private int effectCount;
            private float effectTime;
            /// <summary>
            /// This is static, so every ApplyState shares it. Each new ApplyState clears it, which
            /// lets the effects of one activation avoid repeating a target.
            /// </summary>
            private static readonly HashSet<Point> UsedPoints = new HashSet<Point>();

            public ApplyState(PowerController controller)
                : base(controller)
            {
                // Clearing on entry keeps the previous activation's targets from blocking this
                // one.
                UsedPoints.Clear();
                // Busy is paired with the Ready call that is made once the third effect has been
                // issued.
                this.controller.context.Grid.Busy();
                if (!TutorialController.IsPowerFree(this.controller.context, this.controller.effectType))
                {
                    // Coins are charged once per activation, on entry, not once per effect.
                    this.controller.context.Player.Coins -= this.controller.cost;
                }
            }

            public override void Update(float deltaTime)
            {
                this.effectTime += deltaTime;
                // A long frame can fire several effects at once. Example: effectTime 0.5 issues
                // one effect at 0.5 and one at 0.3, then stops at 0.1, which carries over. A total
                // of exactly 0.2 waits for the next frame.
                while (this.effectTime > 0.2f)
                {
                    this.IssueEffect();
                    this.effectTime -= 0.2f;
                }

                // The state ends on the first Update after the third effect, so the grid stays
                // busy until then.
                if (this.effectCount < 3)
                {
                    return;
                }

                this.controller.state = new InactiveState(this.controller);
                this.controller.context.Grid.Ready();
            }

            private void IssueEffect()
            {
                // This guard is needed because the while loop in Update keeps calling here after
                // the third effect when a frame is long.
                if (this.effectCount >= 3)
                {
                    return;
                }

                this.effectCount++;

                // Any other EffectType still uses up one of the three counts but issues no effect.
                switch (this.controller.effectType)
                {
                    case EffectType.Vertical:
                        this.IssueVerticalEffect();
                        break;
                    case EffectType.NineCells:
                        this.IssueNineCellsEffect();
                        break;
                    case EffectType.Horizontal:
                        this.IssueHorizontalEffect();
                        break;
                }
            }

            private void IssueNineCellsEffect()
            {
                // The loop retries until it finds an unused centre, which ends because only three
                // of the 64 are taken.
                var point = new Point(Rnd.Index(Constants.GridWidth), Rnd.Index(Constants.GridHeight));
                while (UsedPoints.Contains(point))
                {
                    point = new Point(Rnd.Index(Constants.GridWidth), Rnd.Index(Constants.GridHeight));
                }

                UsedPoints.Add(point);
                ItemDestroySelectionState.NineCellsMagicEffect(this.controller.context, point.X, point.Y, false, true);
            }

            private void IssueVerticalEffect()
            {
                // Only the column varies. Y is fixed at 0, so UsedPoints keys each vertical effect
                // by its column alone.
                var point = new Point(Rnd.Index(Constants.GridWidth), 0);
                while (UsedPoints.Contains(point))
                {
                    point = new Point(Rnd.Index(Constants.GridWidth), 0);
                }

                UsedPoints.Add(point);
                ItemDestroySelectionState.VerticalMagicEffect(this.controller.context, point.X, false, true);
            }

            private void IssueHorizontalEffect()
            {
                // This mirrors the vertical case with the axes swapped: X is fixed at 0, so each
                // row is keyed alone.
                var point = new Point(0, Rnd.Index(Constants.GridHeight));
                while (UsedPoints.Contains(point))
                {
                    point = new Point(0, Rnd.Index(Constants.GridHeight));
                }

                UsedPoints.Add(point);
                ItemDestroySelectionState.HorizontalMagicEffect(this.controller.context, point.Y, false, true);
            }
        }
    }
}

namespace Assets.Scripts.Model
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;
    using Assets.Scripts.Runtime;

    using GameModel;

    using UnityEngine;

    /// <summary>
    ///     Контроллер неподвижного элемента.
    /// </summary>
    public class StaticPropController : IUpdateItem
    {
        /// <summary>
        ///     Тип элемента.
        /// </summary>
        public readonly PropType PropType;

        /// <summary>
        ///     Текущий игровой контекст.
        /// </summary>
        public readonly GameContext Context;

        /// <summary>
        ///     Вид элемента.
        /// </summary>
        public StaticPropView View;

        /// <summary>
        ///     Позиция X.
        /// </summary>
        public readonly int X;

        /// <summary>
        ///     Позиция Y.
        /// </summary>
        public readonly int Y;

        /// <summary>
        /// RespawnState sets these two flags from the style. They tell the fade which of the two
        /// sprites are shown and need tinting.
        /// </summary>
        private bool hasBackground;

        private bool hasForeground;
        /// <summary>
        /// This is non-null only while the controller sits in the grid's update list during the
        /// fade. Both Cleanup and the end of the fade remove and null it, so the removal happens
        /// once.
        /// </summary>
        private LinkedListNode<IUpdateItem> node;

        private State state;

        /// <summary>
        ///     Инициализирует новый экземпляр класса <see cref="StaticPropController" />. 
        /// </summary>
        /// <param name="x">Позиция элемента по X.</param>
        /// <param name="y">Позиция элемента по Y.</param>
        /// <param name="propType">Тип элемента.</param>
        /// <param name="context">Текущий игровой контекст.</param>
        public StaticPropController(int x, int y, PropType propType, GameContext context)
        {
            X = x;
            Y = y;
            PropType = propType;
            Context = context;
            // The view comes from a shared pool and may carry settings from an earlier prop.
            // RespawnState resets its sprites, colours, activity and position.
            View = MainModel.Instance.StaticPropPool.Pop();
            // The RespawnState constructor sets up the view and joins the update list at once, so
            // the prop is live when construction returns.
            state = new RespawnState(this);
        }

        /// <summary>
        ///     Обновляет состояние контроллера.
        /// </summary>
        /// <param name="deltaTime">Real-time дельта времени.</param>
        public void Update(float deltaTime)
        {
            if (state != null)
            {
                state.Update(deltaTime);
            }
        }

        /// <summary>
        ///     Уничтожает контроллер.
        /// </summary>
        public void Cleanup()
        {
            // The view is deactivated before it is pushed, so the pool receives it inactive.
            // Nulling View makes a second Cleanup skip this block.
            if (View != null)
            {
                View.GameObject.SetActive(false);
                MainModel.Instance.StaticPropPool.Push(View);
                View = null;
            }

            // Grid slots are stored row by row, and each is cleared only if it still holds this
            // controller. Example: with a width of 8, cell (3,2) is index 2*8+3 = 19.
            if (ReferenceEquals(Context.Grid.BackProps[(Y * Constants.GridWidth) + X], this))
            {
                Context.Grid.BackProps[(Y * Constants.GridWidth) + X] = null;
            }

            if (ReferenceEquals(Context.Grid.FrontProps[(Y * Constants.GridWidth) + X], this))
            {
                Context.Grid.FrontProps[(Y * Constants.GridWidth) + X] = null;
            }

            if (node != null)
            {
                Context.Grid.UpdateList.Remove(node);
                node = null;
            }

            // With no state, later Update calls do nothing.
            this.state = null;
        }

        /// <summary>
        ///     Базовое состояние контроллера.
        /// </summary>
        private abstract class State
        {
            /// <summary>
            ///     Ссылка на контроллера.
            /// </summary>
            protected readonly StaticPropController controller;

            /// <summary>
            ///     Обновляет состояние контроллера.
            /// </summary>
            /// <param name="deltaTime">Real-time дельта времени.</param>
            public abstract void Update(float deltaTime);

            /// <summary>
            /// Инициализирует новый экземпляр класса <see cref="State"/>.
            /// </summary>
            /// <param name="controller">Ссылка на контроллер.</param>
            protected State(StaticPropController controller)
            {
                this.controller = controller;
            }
        }

        /// <summary>
        ///     Состояние появления элемента.
        /// </summary>
        private class RespawnState : State
        {
            /// <summary>
            /// This is the fade length in seconds; respawnTime counts down from it to zero.
            /// </summary>
            private const float ResetTime = 0.5f;
            private readonly Color startColor;
            private readonly Color targetColor;
            private float respawnTime = ResetTime;

            /// <summary>
            ///     Инициализирует новый экземпляр класса <see cref="RespawnState" />.
            /// </summary>
            /// <param name="controller">Ссылка на контроллер.</param>
            public RespawnState(StaticPropController controller)
                : base(controller)
            {
                var styleItem = controller.Context.MapPropStyles[controller.PropType];

                // The start colour is the style colour with alpha 0, so the front sprite's fade
                // changes only its transparency.
                this.startColor = styleItem.Color;
                this.startColor.a = 0;
                this.targetColor = styleItem.Color;

                // A sprite is shown only when the style gives a non-empty name. A null or empty
                // name deactivates that child object.
                controller.hasForeground = styleItem.Sprite != null && styleItem.Sprite.Length > 0;
                controller.View.FrontSprite.gameObject.SetActive(controller.hasForeground);
                if (controller.hasForeground)
                {
                    controller.View.FrontSprite.SetSprite(styleItem.Sprite);
                    controller.View.FrontSprite.scale = new Vector3(styleItem.Scale, styleItem.Scale, styleItem.Scale);
                    controller.View.FrontSprite.color = this.startColor;
                }

                controller.hasBackground = styleItem.Background != null && styleItem.Background.Length > 0;
                controller.View.BackSprite.gameObject.SetActive(controller.hasBackground);
                if (controller.hasBackground)
                {
                    controller.View.BackSprite.SetSprite(styleItem.Background);
                    controller.View.BackSprite.scale = new Vector3(styleItem.Scale, styleItem.Scale, styleItem.Scale);
                    controller.View.BackSprite.color = this.startColor;
                }

                // Shields keep their whole view inactive, though the fade still runs on it.
                if (controller.PropType == PropType.Shield)
                {
                    controller.View.GameObject.SetActive(false);
                }
                else
                {
                    controller.View.GameObject.SetActive(true);
                }

                // The position is the cell's world position plus a per-type offset from
                // ItemController.
                controller.View.Transform.localPosition = GridModel.WorldPos(controller.X, controller.Y) + ItemController.PropPosition(controller.PropType);
                // Joining the update list is what gets Update called on each frame of the fade.
                controller.node = controller.Context.Grid.UpdateList.AddLast(controller);
            }

            /// <summary>
            ///     Обновляет состояние контроллера.
            /// </summary>
            /// <param name="deltaTime">Real-time дельта времени.</param>
            public override void Update(float deltaTime)
            {
                this.respawnTime -= deltaTime;
                if (controller.hasForeground)
                {
                    // respawnTime / ResetTime falls from 1 to 0, so Lerp moves from startColor to
                    // targetColor. Example: after 0.2 seconds the fraction is 0.6, which gives
                    // alpha at 40 percent of the target's.
                    controller.View.FrontSprite.color = Color.Lerp(this.targetColor, this.startColor, this.respawnTime / ResetTime);
                }
                if (controller.hasBackground)
                {
                    // The back sprite fades from the transparent style colour to plain white, not
                    // to the style colour.
                    controller.View.BackSprite.color = Color.Lerp(Color.white, this.startColor, this.respawnTime / ResetTime);
                }

                // Color.Lerp clamps the fraction, so a negative respawnTime on the last frame is
                // harmless; the exact end colours are set below.
                if (this.respawnTime > 0)
                {
                    return;
                }

                if (controller.hasForeground)
                {
                    controller.View.FrontSprite.color = this.targetColor;
                }
                if (controller.hasBackground)
                {
                    controller.View.BackSprite.color = Color.white;
                }

                // Leaving the update list once the fade is done keeps idle props out of per-frame
                // updates.
                if (controller.node != null)
                {
                    controller.Context.Grid.UpdateList.Remove(controller.node);
                    controller.node = null;
                }

                // IdleState's Update is empty, so the prop stays as it is until Cleanup.
                controller.state = new IdleState(controller);
            }
        }

        /// <summary>
        ///     Состояние неактивного элемента.
        /// </summary>
        private class IdleState : State
        {
            /// <summary>
            ///     Инициализирует новый экземпляр класса <see cref="IdleState" />.
            /// </summary>
            /// <param name="controller">Ссылка на контроллер.</param>
            public IdleState(StaticPropController controller)
                : base(controller)
            {
            }

            /// <summary>
            ///     Обновляет состояние контроллера.
            /// </summary>
            /// <param name="deltaTime">Real-time дельта времени.</param>
            public override void Update(float deltaTime)
            {
            }
        }
    }
}

namespace Assets.Scripts.Model
{
    using UnityEngine;

    /// <summary>
    ///     Вид неактивного элемента.
    /// </summary>
    public class StaticPropView
    {
        /// <summary>
        ///     Ссылка на GameObject.
        /// </summary>
        public readonly GameObject GameObject;

        /// <summary>
        ///     Ссылка на Transform.
        /// </summary>
        public readonly Transform Transform;

        /// <summary>
        ///     Передний спрайт.
        /// </summary>
        public readonly tk2dSprite FrontSprite;

        /// <summary>
        ///     Задний спрайт.
        /// </summary>
        public readonly tk2dSprite BackSprite;

        /// <summary>
        ///     Инициализирует новый экземпляр класса <see cref="StaticPropView" />.
        /// </summary>
        /// <param name="gameObject">Ссылка на GameObject.</param>
        public StaticPropView(GameObject gameObject)
        {
            this.GameObject = gameObject;
            this.Transform = gameObject.transform;
            // Sprites are found by child name. Children with other names are ignored, and if two
            // children share a name the later one wins.
            for (var i = 0; i < this.Transform.childCount; i++)
            {
                var child = this.Transform.GetChild(i);
                if (child.name.Equals("Front"))
                {
                    this.FrontSprite = child.GetComponent<tk2dSprite>();
                }
                else if (child.name.Equals("Back"))
                {
                    this.BackSprite = child.GetComponent<tk2dSprite>();
                }
            }

            // A missing child only logs this warning; the matching field stays null.
            if (this.FrontSprite == null || this.BackSprite == null)
            {
                Debug.LogWarning("FrontSprite == null || BackSprite == null");
            }
        }
    }
}
