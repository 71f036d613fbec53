using System.Collections.Generic;
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// The 8x8 board: gems and props by cell (index y * 8 + x, row 0 at the top), the busy marks of
	/// gems and of grid-wide work, and the list of things updated besides the gems.
	/// </summary>
	public class GridModel : IGridModel
	{
		public readonly ItemController[] Items = new ItemController[Constants.GridWidth * Constants.GridHeight];
		public readonly StaticPropController[] BackProps = new StaticPropController[Constants.GridWidth * Constants.GridHeight];
		public readonly StaticPropController[] FrontProps = new StaticPropController[Constants.GridWidth * Constants.GridHeight];
		public readonly DynamicPropController[] DynamicProps = new DynamicPropController[Constants.GridWidth * Constants.GridHeight];
		public readonly LinkedList<IUpdateItem> UpdateList = new LinkedList<IUpdateItem> ();

		/// <summary>
		/// Raised whenever the board changes in a way the context must look at.
		/// </summary>
		public int WorldVersion;
		public bool ItemSwapLocked;

		private int itemBusyCount;
		private int busyCount;

		public int Width
		{
			get { return Constants.GridWidth; }
		}

		public int Height
		{
			get { return Constants.GridHeight; }
		}

		public ItemController this [int x, int y]
		{
			get { return Items [y * Constants.GridWidth + x]; }
			set { Items [y * Constants.GridWidth + x] = value; }
		}

		public ItemController this [Point point]
		{
			get { return this [point.X, point.Y]; }
		}

		public bool IsReady
		{
			get { return itemBusyCount == 0 && busyCount == 0; }
		}

		public void ItemBusy ()
		{
			itemBusyCount++;
		}

		public void ItemReady ()
		{
			itemBusyCount--;
		}

		public void Busy ()
		{
			busyCount++;
		}

		public void Ready ()
		{
			busyCount--;
		}

		/// <summary>
		/// The centre of a cell in PlayField space; row -1 lies just above the board, row 8 just
		/// below.
		/// </summary>
		public static Vector2 WorldPos (int x, int y)
		{
			return new Vector2 ((x - (Constants.GridWidth - 1) / 2f) * Constants.ItemSize, ((Constants.GridHeight - 1) / 2f - y) * Constants.ItemSize);
		}

		/// <summary>
		/// The cell under a PlayField position, or Point.Invalid off the board.
		/// </summary>
		public static Point GridPos (Vector2 position)
		{
			var x = (int)System.Math.Floor (position.x / Constants.ItemSize + Constants.GridWidth / 2f);
			var y = (int)System.Math.Floor (Constants.GridHeight / 2f - position.y / Constants.ItemSize);
			if (x < 0 || y < 0 || x >= Constants.GridWidth || y >= Constants.GridHeight)
				return Point.Invalid;
			return new Point (x, y);
		}

		public bool IsHole (int x, int y)
		{
			var prop = BackProps [y * Constants.GridWidth + x];
			return prop != null && prop.PropType == PropType.Hole;
		}

		/// <summary>
		/// A gem that is not busy, under no front prop or spider, while swaps are not locked.
		/// </summary>
		public bool CanInteract (int x, int y)
		{
			if (x < 0 || y < 0 || x >= Constants.GridWidth || y >= Constants.GridHeight || ItemSwapLocked)
				return false;
			var index = y * Constants.GridWidth + x;
			return Items [index] != null && !Items [index].IsBusy && FrontProps [index] == null && DynamicProps [index] == null;
		}

		public bool IsRowReady (int y)
		{
			for (int x = 0; x < Constants.GridWidth; x++) {
				if (!IsSettled (x, y))
					return false;
			}
			return true;
		}

		public bool IsColReady (int x)
		{
			for (int y = 0; y < Constants.GridHeight; y++) {
				if (!IsSettled (x, y))
					return false;
			}
			return true;
		}

		private bool IsSettled (int x, int y)
		{
			var item = this [x, y];
			return IsHole (x, y) || (item != null && !item.IsBusy);
		}

		/// <summary>
		/// Props left on the board, holes aside.
		/// </summary>
		public int CountBlockStats ()
		{
			int count = 0;
			for (int i = 0; i < Items.Length; i++) {
				if (BackProps [i] != null && BackProps [i].PropType != PropType.Hole)
					count++;
				if (FrontProps [i] != null)
					count++;
				if (DynamicProps [i] != null)
					count++;
			}
			return count;
		}

		/// <summary>
		/// GroupId 0 for an empty cell; the prop is the OR of the cell's props.
		/// </summary>
		public SerializedCell GetCell (int x, int y)
		{
			var index = y * Constants.GridWidth + x;
			var item = Items [index];
			var cell = new SerializedCell ();
			if (item != null) {
				cell.GroupId = item.GroupId;
				cell.EffectType = item.Effect;
			}
			if (BackProps [index] != null)
				cell.PropType |= BackProps [index].PropType;
			if (FrontProps [index] != null)
				cell.PropType |= FrontProps [index].PropType;
			if (DynamicProps [index] != null)
				cell.PropType |= DynamicProps [index].PropType;
			return cell;
		}

		/// <summary>
		/// The group of each cell for line finding: 0 for an empty cell and for a HyperColor gem,
		/// which joins no line.
		/// </summary>
		public int[] Groups ()
		{
			var groups = new int[Items.Length];
			for (int i = 0; i < Items.Length; i++) {
				var item = Items [i];
				groups [i] = item == null || item.Effect == EffectType.HyperColor ? 0 : item.GroupId;
			}
			return groups;
		}

		/// <summary>
		/// The length of the line of one group through a cell, along one axis.
		/// </summary>
		public static int LineLength (int[] groups, int x, int y, bool horizontal)
		{
			var group = groups [y * Constants.GridWidth + x];
			if (group == 0)
				return 0;
			int dx = horizontal ? 1 : 0;
			int dy = horizontal ? 0 : 1;
			int length = 1;
			for (int step = -1; step <= 1; step += 2) {
				int cx = x + dx * step;
				int cy = y + dy * step;
				while (cx >= 0 && cy >= 0 && cx < Constants.GridWidth && cy < Constants.GridHeight && groups [cy * Constants.GridWidth + cx] == group) {
					length++;
					cx += dx * step;
					cy += dy * step;
				}
			}
			return length;
		}

		public static bool HasLineAt (int[] groups, int x, int y)
		{
			return LineLength (groups, x, y, true) >= 3 || LineLength (groups, x, y, false) >= 3;
		}

		/// <summary>
		/// A gem that a swap with its right or lower neighbour would match, or Point.Invalid. A
		/// HyperColor gem next to any gem is a move.
		/// </summary>
		public Point FindMove ()
		{
			var groups = Groups ();
			for (int y = 0; y < Constants.GridHeight; y++) {
				for (int x = 0; x < Constants.GridWidth; x++) {
					if (!CanInteract (x, y))
						continue;
					for (int direction = 0; direction < 2; direction++) {
						int ox = x + 1 - direction;
						int oy = y + direction;
						if (!CanInteract (ox, oy))
							continue;
						if (this [x, y].Effect == EffectType.HyperColor || this [ox, oy].Effect == EffectType.HyperColor)
							return new Point (x, y);
						if (SwapMakesLine (groups, x, y, ox, oy))
							return new Point (x, y);
					}
				}
			}
			return Point.Invalid;
		}

		public static bool SwapMakesLine (int[] groups, int x1, int y1, int x2, int y2)
		{
			int a = y1 * Constants.GridWidth + x1;
			int b = y2 * Constants.GridWidth + x2;
			int saved = groups [a];
			groups [a] = groups [b];
			groups [b] = saved;
			bool line = HasLineAt (groups, x1, y1) || HasLineAt (groups, x2, y2);
			groups [b] = groups [a];
			groups [a] = saved;
			return line;
		}

		/// <summary>
		/// Updates every gem once, then the update list; both may change while they run.
		/// </summary>
		public void Update (float deltaTime, float time)
		{
			var items = (ItemController[])Items.Clone ();
			foreach (var item in items) {
				if (item != null)
					item.Update (deltaTime, time);
			}

			var node = UpdateList.First;
			while (node != null) {
				var next = node.Next;
				node.Value.Update (deltaTime);
				node = next;
			}
		}
	}
}
