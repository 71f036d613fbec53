/*
 * The state is built on a touch down, with the start point converted into PlayField space.
 * PostInitialize releases any gem left selected, then selects the touched cell and puts its gem
 * into a drag state. On a cell that can't be used, it makes the prop there block and ignores the
 * touch. Later moves are measured from the start point, and the first one to reach half a cell
 * starts a swap. A swap and a release each hand input back to IdleInputState.
 */
namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;
    using Assets.Scripts.Model;

    using UnityEngine;

    /// <summary>
    /// A finger on the board: it selects the touched gem, swaps it with the neighbour it is dragged
    /// half a cell towards, and on release keeps the selection for a tap on a neighbour.
    /// </summary>
    public class TouchInputState : InputState
    {
        private readonly GameContext context;
        /// <summary>
        /// Kept in PlayField units so it can be compared directly with ItemSize.
        /// </summary>
        private readonly Vector2 startPos;
        /// <summary>
        /// Invalid whenever no gem is held, which makes later moves and the release do nothing to
        /// gems.
        /// </summary>
        private Point point;

        public TouchInputState(InputController controller, GameContext context, Vector2 pos)
            : base(controller)
        {
            this.context = context;
            this.startPos = ToPlayField(pos);
        }

        public override void PostInitialize()
        {
            this.context.ResetHint();

            // A gem left selected by an earlier touch stops being held.
            if (this.context.Selection.IsValid)
            {
                var previous = this.context.Grid[this.context.Selection];
                this.context.ResetSelection(this.context.Selection.X, this.context.Selection.Y);
                if (previous != null && !previous.IsBusy)
                {
                    previous.SetState(new ItemIdleState(previous));
                }
            }

            this.point = GridModel.GridPos(this.startPos);
            if (!this.point.IsValid)
            {
                return;
            }

            var grid = this.context.Grid;
            if (!grid.CanInteract(this.point.X, this.point.Y))
            {
                // The props list is indexed row by row, y times the grid width plus x.
                var spider = grid.DynamicProps[this.point.Y * Constants.GridWidth + this.point.X];
                if (spider != null)
                {
                    spider.Block();
                }

                this.point = Point.Invalid;
                return;
            }

            this.context.Selection = this.point;
            var selection = MainModel.Instance.Selection;
            selection.gameObject.SetActive(true);
            // The cell's PlayField position is converted to world space because the marker is
            // placed by world position.
            selection.transform.position = MainModel.Instance.PlayField.transform.TransformPoint(GridModel.WorldPos(this.point.X, this.point.Y));
            grid[this.point].SetState(new ItemDragState(grid[this.point]));
        }

        public override void OnTouchMove(Vector2 pos)
        {
            if (!this.point.IsValid)
            {
                return;
            }

            var delta = ToPlayField(pos) - this.startPos;
            var half = Constants.ItemSize / 2f;
            // A drag must reach half a cell on at least one axis; below that on both axes the gem
            // stays held.
            if (Mathf.Abs(delta.x) < half && Mathf.Abs(delta.y) < half)
            {
                return;
            }

            var x = this.point.X;
            var y = this.point.Y;
            // The larger axis wins and a tie goes horizontal. A delta of (30, -40), for example,
            // picks vertical, and the negative y moves one row down.
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
            {
                x += delta.x > 0 ? 1 : -1;
            }
            else
            {
                // Rows grow downwards while PlayField y grows upwards.
                y += delta.y > 0 ? -1 : 1;
            }

            var grid = this.context.Grid;
            var item = grid[this.point];
            // A blocked neighbour keeps the gem held, so a later move the other way can still
            // swap.
            if (!grid.CanInteract(x, y))
            {
                return;
            }

            // The gem now belongs to the swap state, so this state must not give it a
            // drag-completed state later.
            this.point = Point.Invalid;
            ItemSwapState.BeginSwap(item, grid[x, y]);
            this.controller.SetInputState(new IdleInputState(this.controller, this.context));
        }

        public override void OnTouchUp(Vector2 pos)
        {
            if (this.point.IsValid)
            {
                var item = this.context.Grid[this.point];
                // A release without a swap leaves Selection set, so a tap on a neighbour can use
                // it. The next touch's PostInitialize clears it.
                item.SetState(new ItemDragCompletedState(item));
            }

            this.controller.SetInputState(new IdleInputState(this.controller, this.context));
        }

        private static Vector2 ToPlayField(Vector2 pos)
        {
            // Goes from screen to world through the camera, then into the PlayField's local space
            // where the grid positions live.
            var worldPos = MainModel.Instance.MainCamera.ScreenToWorldPoint(pos);
            return MainModel.Instance.PlayField.transform.InverseTransformPoint(worldPos);
        }
    }
}
