/*
 * Runs one level on the 8x8 board. The constructor gathers the style's gems, effects and props
 * from MainModel's item setup; GenerateProps, GenerateItems or RestoreGameField fill the board,
 * and Update drives it each frame. Each frame the grid and powers update first; once no gem or
 * grid work is busy, Fill drops gems and adds new ones, and only when nothing fell is a new
 * WorldVersion checked for lines or, failing any move, a full discard. SaveGame writes the board
 * out and Destroy returns every view to its pool.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// One level being played: its grid, styles and powers. When the grid is ready it fills the
	/// empty cells, then resolves the lines the last change made, and replaces a board with no
	/// move.
	/// </summary>
	public class GameContext
	{
		public readonly GridModel Grid = new GridModel ();
		public readonly PlayerData Player;
		public readonly GameStyleSpecific GameStyle;
		/// <summary>
		/// Keyed by GroupId and holding only this style's items; a later entry with the same id
		/// replaces an earlier one.
		/// </summary>
		public readonly Dictionary<int, GameStyleItem> MapItemStyles = new Dictionary<int, GameStyleItem> ();
		public readonly Dictionary<EffectType, GameStyleItem> MapEffectStyles = new Dictionary<EffectType, GameStyleItem> ();
		public readonly Dictionary<PropType, GameStyleItem> MapPropStyles = new Dictionary<PropType, GameStyleItem> ();
		public readonly Dictionary<EffectType, PowerController> Powers = new Dictionary<EffectType, PowerController> ();
		public readonly int LevelIndex;
		public readonly string LevelId;
		public readonly int SwapCount;
		public readonly int BestSwapCount;
		public readonly int GoodSwapCount;
		public readonly int FieldCount;
		public Point Selection = Point.Invalid;

		/// <summary>
		/// Letter i of PropLetters maps to FieldProps[i], so 'S' at index 2 gives Skull; the two
		/// must keep the same order.
		/// </summary>
		private const string PropLetters = "BLSPH";
		private static readonly PropType[] FieldProps = { PropType.Block, PropType.Lock, PropType.Skull, PropType.Spider, PropType.Hole };

		private readonly GameLevelModel level;
		/// <summary>
		/// The GroupIds new gems are drawn from; Fill and GenerateItems index into it without
		/// checking its length, so the style needs at least one item.
		/// </summary>
		private readonly int[] groupIds;
		/// <summary>
		/// WorldVersion only counts up, so -1 matches no version and the first ready frame checks
		/// the board at once.
		/// </summary>
		private int checkedVersion = -1;
		private float hintTime;

		public GameContext (GameStyle style, GameLevelModel level, int levelIndex)
		{
			this.level = level;
			LevelIndex = levelIndex;
			LevelId = level.LevelId;
			SwapCount = level.SwapLimit;
			BestSwapCount = level.BestSwapCount;
			GoodSwapCount = level.GoodSwapCount;
			FieldCount = level.Fields.Length;
			Player = Persistence.Database.Player;

			var setup = MainModel.Instance.ItemSetup;
			// When several entries share the style, the last one is kept.
			foreach (var specific in setup.GameStyles) {
				if (specific.GameStyle == style)
					GameStyle = specific;
			}
			var groups = new List<int> ();
			foreach (var item in setup.Items) {
				if (item.GameStyle != style)
					continue;
				MapItemStyles [item.GroupId] = item;
				groups.Add (item.GroupId);
			}
			groupIds = groups.ToArray ();
			foreach (var item in setup.Effects) {
				if (item.GameStyle == style)
					MapEffectStyles [item.EffectType] = item;
			}
			foreach (var item in setup.Props) {
				if (item.GameStyle == style)
					MapPropStyles [item.PropType] = item;
			}

			Powers.Add (EffectType.NineCells, new PowerController (this, EffectType.NineCells, Constants.MapMana [ManaType.Gray]));
			Powers.Add (EffectType.Horizontal, new PowerController (this, EffectType.Horizontal, Constants.MapMana [ManaType.Red]));
			Powers.Add (EffectType.Vertical, new PowerController (this, EffectType.Vertical, Constants.MapMana [ManaType.Blue]));
		}

		/// <summary>
		/// True while a change has not been looked at or its work is not over.
		/// </summary>
		public bool ActionsInProgress { get; private set; }

		/// <summary>
		/// Levels lose on swaps only when they limit them.
		/// </summary>
		public bool IsSwapLimited
		{
			get { return SwapCount > 0; }
		}

		public void Update (float deltaTime, float time)
		{
			Grid.Update (deltaTime, time);
			foreach (var power in Powers.Values)
				power.Update (deltaTime);

			// The && order matters: Fill runs on every ready frame, and lines are only looked for
			// on a frame when nothing fell, once per new WorldVersion.
			if (Grid.IsReady && !Fill () && Grid.WorldVersion != checkedVersion) {
				checkedVersion = Grid.WorldVersion;
				// A board with no line and no move has every gem discarded, and Fill is called
				// straight after.
				if (!ResolveLines () && Grid.FindMove () == Point.Invalid) {
					DiscardAll ();
					Fill ();
				}
			}

			// When Fill moves gems it raises WorldVersion past checkedVersion, so
			// ActionsInProgress stays true that frame even though the grid reports ready.
			ActionsInProgress = !Grid.IsReady || Grid.WorldVersion != checkedVersion;
			UpdateHint (deltaTime);
		}

		public void AddScore (Vector3 position, int count)
		{
			// position is not used; only the count goes into the current game's score.
			Player.CurrentGame.Score += count;
		}

		public void ResetSelection (int x, int y)
		{
			// Only clears when the given cell is the selected one, so a gem leaving another cell
			// keeps the selection.
			if (Selection.X != x || Selection.Y != y)
				return;
			Selection = Point.Invalid;
			MainModel.Instance.Selection.gameObject.SetActive (false);
		}

		public void ResetHint ()
		{
			hintTime = 0f;
			MainModel.Instance.Hint.gameObject.SetActive (false);
		}

		private void UpdateHint (float deltaTime)
		{
			// A busy board, hints turned off or locked swaps start the wait over.
			if (ActionsInProgress || !Player.HintsOn || Grid.ItemSwapLocked) {
				ResetHint ();
				return;
			}
			// Once the wait has passed nothing more happens until ResetHint, so the move search
			// runs once per wait; if it finds no move, no hint appears before the next reset.
			if (hintTime >= Constants.HintDelayTime)
				return;
			hintTime += deltaTime;
			if (hintTime < Constants.HintDelayTime)
				return;
			var move = Grid.FindMove ();
			if (move == Point.Invalid)
				return;
			var hint = MainModel.Instance.Hint;
			// WorldPos is in PlayField space, so TransformPoint turns it into the world position
			// the hint takes.
			hint.position = MainModel.Instance.PlayField.transform.TransformPoint (GridModel.WorldPos (move.X, move.Y));
			hint.gameObject.SetActive (true);
		}

		/// <summary>
		/// Lets the gems above every empty cell fall and brings new random gems in from the top;
		/// true when anything moved.
		/// </summary>
		private bool Fill ()
		{
			// Each column is packed downwards: rows are read from the bottom, holes are skipped,
			// and the gems, in order, take the lowest free cells. With no holes and gems only at
			// rows 2 and 5, the gem from row 5 goes to row 7, the one from row 2 to row 6, and
			// rows 5 to 0 get new gems.
			bool changed = false;
			for (int x = 0; x < Constants.GridWidth; x++) {
				var column = new List<ItemController> ();
				var cells = new List<int> ();
				for (int y = Constants.GridHeight - 1; y >= 0; y--) {
					if (Grid.IsHole (x, y))
						continue;
					cells.Add (y);
					if (Grid [x, y] != null)
						column.Add (Grid [x, y]);
					// Every non-hole cell is cleared before the refill, so no gem is left in two
					// cells.
					Grid [x, y] = null;
				}
				for (int i = 0; i < column.Count; i++)
					Grid [x, cells [i]] = column [i];
				for (int i = 0; i < column.Count; i++) {
					var item = column [i];
					// A gem already in its cell keeps its state; only gems that moved start
					// falling.
					if (item.Y == cells [i])
						continue;
					item.Y = cells [i];
					item.SetState (new ItemFallState (item));
					changed = true;
				}
				for (int i = column.Count; i < cells.Count; i++) {
					// New gems are random and may form lines; ResolveLines takes those up on a
					// later frame.
					AddItem (x, cells [i], groupIds [Rnd.Index (groupIds.Length)], EffectType.None);
					changed = true;
				}
			}
			// WorldVersion rises once per call, however many cells changed.
			if (changed)
				Grid.WorldVersion++;
			return changed;
		}

		private ItemController AddItem (int x, int y, int groupId, EffectType effect)
		{
			var item = new ItemController (groupId, Grid, this);
			item.X = x;
			item.Y = y;
			item.Effect = effect;
			Grid [x, y] = item;
			// The gem is in the grid before its initialize state is set.
			item.SetState (new ItemInitializeState (item));
			return item;
		}

		/// <summary>
		/// Finds the lines of three or more in rows and columns, joins lines that share a gem, and
		/// sets their gems destroying or merging into an effect gem; true when any was found.
		/// </summary>
		private bool ResolveLines ()
		{
			// Groups gives 0 for an empty cell or a HyperColor gem, so such a cell ends any run.
			var groups = Grid.Groups ();
			var lines = new List<List<ItemController>> ();
			var horizontal = new List<bool> ();
			// Direction 0 reads row a left to right, direction 1 column a top to bottom; b goes
			// one step past the edge with group 0 so the last run of each row or column is closed
			// too.
			for (int direction = 0; direction < 2; direction++) {
				for (int a = 0; a < Constants.GridHeight; a++) {
					var run = new List<ItemController> ();
					for (int b = 0; b <= Constants.GridWidth; b++) {
						int x = direction == 0 ? b : a;
						int y = direction == 0 ? a : b;
						int group = b < Constants.GridWidth ? groups [y * Constants.GridWidth + x] : 0;
						// A run ends where the group differs from its first gem; runs of three or
						// more are kept along with their direction.
						if (run.Count > 0 && group != run [0].GroupId) {
							if (run.Count >= 3) {
								lines.Add (run);
								horizontal.Add (direction == 0);
							}
							run = new List<ItemController> ();
						}
						if (group != 0)
							run.Add (Grid [x, y]);
					}
				}
			}

			var joined = new bool[lines.Count];
			for (int i = 0; i < lines.Count; i++) {
				if (joined [i])
					continue;
				var gems = new List<ItemController> (lines [i]);
				var result = Count (lines [i], 0);
				var total = Score (lines [i]);
				// A lone line gives HyperColor at 5 or more, Horizontal or Vertical at 4 by its
				// direction, and no effect at 3.
				EffectType effect = lines [i].Count >= 5 ? EffectType.HyperColor : lines [i].Count == 4 ? (horizontal [i] ? EffectType.Horizontal : EffectType.Vertical) : EffectType.None;
				// Only later lines sharing a gem with line i itself are joined, and a joined line
				// is skipped later. Crossing lines make NineCells, or BothLines when either count
				// reaches Constants.LineCombo; the shared gem is listed in gems once for each
				// line.
				for (int j = i + 1; j < lines.Count; j++) {
					if (joined [j] || !Shares (lines [i], lines [j]))
						continue;
					joined [j] = true;
					// Offset gems.Count points the joined line's indexes at where its gems are
					// about to be appended: after a first line of 3 they run from 3 to 5.
					var other = Count (lines [j], gems.Count);
					effect = result.Count >= Constants.LineCombo || other.Count >= Constants.LineCombo ? EffectType.BothLines : EffectType.NineCells;
					result = new CountResult (result, other);
					gems.AddRange (lines [j]);
					total += Score (lines [j]);
				}

				// With no effect to create, or when a gem of the group already carries one, every
				// gem not yet busy is destroyed instead of merged.
				if (effect == EffectType.None || result.HasSpecial) {
					// Plain gems are taken first, so the magic of an effect gem in the line does not
					// take them from their match.
					gems.Sort ((a, b) => (a.Effect != EffectType.None).CompareTo (b.Effect != EffectType.None));
					foreach (var gem in gems) {
						if (gem.IsBusy)
							continue;
						gem.SetState (new ItemDestroySelectionState (gem, false, true, 1));
					}
				} else {
					// GenerateSwapIndex picks the gem that becomes the effect gem; if it is busy,
					// the first free gem is used instead.
					var target = gems [result.GenerateSwapIndex ()];
					if (target.IsBusy)
						target = gems.Find (gem => !gem.IsBusy);
					// With no free gem the group is skipped, and so is the score for its gems.
					if (target == null)
						continue;
					if (effect == EffectType.HyperColor)
						Player.CurrentGame.HyperColorCreated = true;
					target.SetState (new ItemCreateEffectState (target, effect));
					foreach (var gem in gems) {
						if (gem != target && !gem.IsBusy)
							gem.SetState (new ItemMergeState (gem, GridModel.WorldPos (target.X, target.Y)));
					}
					Sounds.PlaySound (GameStyle.ComboSound);
				}
				// Each line adds one per gem, so a gem shared by two joined lines is counted in
				// both Score calls.
				AddScore (total.AveragePosition, total.Count);
			}

			// Swap marks are cleared on every gem after each check, so a mark only counts in the
			// first check after the swap.
			foreach (var item in Grid.Items) {
				if (item != null)
					item.IsSwapped = false;
			}
			// True whenever lines were found, even if every group was skipped for busy gems.
			return lines.Count > 0;
		}

		/// <summary>
		/// A line's count result; its indexes are places in the list of gems being joined, which
		/// starts at offset.
		/// </summary>
		private static CountResult Count (List<ItemController> line, int offset)
		{
			var result = new CountResult (line.Count);
			result.MinIndex = offset;
			result.MaxIndex = offset + line.Count - 1;
			for (int i = 0; i < line.Count; i++) {
				if (line [i].Effect != EffectType.None)
					result.HasSpecial = true;
				// SwapIndex keeps only the first swapped gem of the line.
				if (line [i].IsSwapped && result.SwapIndex == -1)
					result.SwapIndex = offset + i;
			}
			return result;
		}

		private static DestroyResult Score (List<ItemController> line)
		{
			var result = new DestroyResult ();
			foreach (var gem in line)
				result += new DestroyResult (1, GridModel.WorldPos (gem.X, gem.Y));
			return result;
		}

		private static bool Shares (List<ItemController> a, List<ItemController> b)
		{
			foreach (var gem in a) {
				if (b.Contains (gem))
					return true;
			}
			return false;
		}

		private void DiscardAll ()
		{
			// Every gem on the board is set to discard, busy or not.
			foreach (var item in Grid.Items) {
				if (item != null)
					item.SetState (new ItemDiscardState (item));
			}
		}

		/// <summary>
		/// Fills every empty cell but holes with gems of random groups, leaving no line of three
		/// and at least one move; effects gives how many new gems get each effect.
		/// </summary>
		public void GenerateItems (Dictionary<EffectType, int> effects)
		{
			// Only empty cells that are not holes are filled; gems already on the board keep their
			// groups and count when looking for lines.
			var empty = new List<int> ();
			for (int i = 0; i < Grid.Items.Length; i++) {
				if (Grid.Items [i] == null && !Grid.IsHole (i % Constants.GridWidth, i / Constants.GridWidth))
					empty.Add (i);
			}

			var groups = Grid.Groups ();
			// Up to 100 tries: each empty cell takes the first group, from a random start, that
			// makes no line there, and if all do, the last group tried stays. From the second try,
			// later cells still hold the previous try's groups while earlier ones are chosen. If
			// no try yields a move, the last layout is kept.
			for (int attempt = 0; attempt < 100; attempt++) {
				foreach (var index in empty) {
					groups [index] = 0;
					var start = Rnd.Index (groupIds.Length);
					for (int k = 0; k < groupIds.Length; k++) {
						groups [index] = groupIds [(start + k) % groupIds.Length];
						if (!GridModel.HasLineAt (groups, index % Constants.GridWidth, index / Constants.GridWidth))
							break;
					}
				}
				if (HasMove (groups))
					break;
			}

			var created = new List<ItemController> ();
			foreach (var index in empty)
				created.Add (AddItem (index % Constants.GridWidth, index / Constants.GridWidth, groups [index], EffectType.None));
			// Each effect goes to pair.Value new gems picked at random; a picked gem leaves the
			// choice, so none gets two effects, and the loop stops early when no new gem is left.
			foreach (var pair in effects) {
				for (int n = 0; n < pair.Value && created.Count > 0; n++) {
					var item = created [Rnd.Index (created.Count)];
					created.Remove (item);
					item.Effect = pair.Key;
					item.AttachEffectView (MainModel.Instance.EffectPool.Pop ());
				}
			}
			// One version bump makes the next ready Update check the new board.
			Grid.WorldVersion++;
		}

		private bool HasMove (int[] groups)
		{
			for (int y = 0; y < Constants.GridHeight; y++) {
				for (int x = 0; x < Constants.GridWidth; x++) {
					// x < 7 and y < 7 keep the neighbour on the 8-wide board. Unlike FindMove,
					// only holes and props are checked, since the groups are candidates not yet
					// placed as gems.
					if (x < 7 && Swappable (x, y) && Swappable (x + 1, y) && GridModel.SwapMakesLine (groups, x, y, x + 1, y))
						return true;
					if (y < 7 && Swappable (x, y) && Swappable (x, y + 1) && GridModel.SwapMakesLine (groups, x, y, x, y + 1))
						return true;
				}
			}
			return false;
		}

		private bool Swappable (int x, int y)
		{
			var index = y * Constants.GridWidth + x;
			return !Grid.IsHole (x, y) && Grid.FrontProps [index] == null && Grid.DynamicProps [index] == null;
		}

		/// <summary>
		/// Places the props of one field: '.' nothing, B block, L lock, S skull, P spider, H hole.
		/// </summary>
		public void GenerateProps (int field)
		{
			var props = level.Fields [field];
			// Only the first Items.Length characters are read; a shorter field leaves the
			// remaining cells without props.
			for (int i = 0; i < props.Length && i < Grid.Items.Length; i++) {
				// '.' and any character not in PropLetters give -1 and place nothing; 'H' on a
				// cell that already has a hole is skipped.
				var kind = PropLetters.IndexOf (props [i]);
				if (kind < 0 || (FieldProps [kind] == PropType.Hole && Grid.IsHole (i % Constants.GridWidth, i / Constants.GridWidth)))
					continue;
				AddProp (i % Constants.GridWidth, i / Constants.GridWidth, FieldProps [kind]);
			}
		}

		private void AddProp (int x, int y, PropType propType)
		{
			var index = y * Constants.GridWidth + x;
			// Spiders go to DynamicProps, locks and skulls to FrontProps, and blocks, holes and
			// any other type to BackProps, where IsHole looks for holes.
			switch (propType) {
			case PropType.Spider:
				Grid.DynamicProps [index] = new DynamicPropController (x, y, propType, this);
				break;
			case PropType.Lock:
			case PropType.Skull:
				Grid.FrontProps [index] = new StaticPropController (x, y, propType, this);
				break;
			default:
				Grid.BackProps [index] = new StaticPropController (x, y, propType, this);
				break;
			}
		}

		/// <summary>
		/// Rebuilds the props and gems of CurrentGame.Cells.
		/// </summary>
		public void RestoreGameField ()
		{
			var cells = Player.CurrentGame.Cells;
			for (int i = 0; i < cells.Length; i++) {
				// PropType is read as bit flags: each value other than None that shares a bit with
				// the cell's PropType adds its prop.
				foreach (PropType propType in System.Enum.GetValues (typeof(PropType))) {
					if (propType != PropType.None && (cells [i].PropType & propType) != 0)
						AddProp (i % Constants.GridWidth, i / Constants.GridWidth, propType);
				}
			}
			// Props are placed before gems; GroupId 0 marks a cell saved without a gem.
			for (int i = 0; i < cells.Length; i++) {
				if (cells [i].GroupId == 0)
					continue;
				AddItem (i % Constants.GridWidth, i / Constants.GridWidth, cells [i].GroupId, cells [i].EffectType);
			}
			Grid.WorldVersion++;
		}

		/// <summary>
		/// Saves only when every gem may be saved: the cells into the current game, the game under
		/// its level, then the database.
		/// </summary>
		public void SaveGame ()
		{
			// A single gem that cannot be saved cancels the whole save, and nothing is written.
			foreach (var item in Grid.Items) {
				if (item != null && !item.IsSerializable)
					return;
			}
			Player.UpdateCurrentGame (Grid);
			// The current game object itself is stored under LevelId; only the database file is
			// written, not user.data.
			Player.SavedGames [LevelId] = Player.CurrentGame;
			Persistence.SaveDatabase ();
		}

		/// <summary>
		/// Gives every view back to its pool and hides the selection and hint.
		/// </summary>
		public void Destroy ()
		{
			// A copy is walked so Cleanup calls can change UpdateList without breaking the loop;
			// the list is cleared afterwards.
			foreach (var updateItem in new List<IUpdateItem> (Grid.UpdateList))
				updateItem.Cleanup ();
			Grid.UpdateList.Clear ();
			for (int i = 0; i < Grid.Items.Length; i++) {
				if (Grid.BackProps [i] != null)
					Grid.BackProps [i].Cleanup ();
				if (Grid.FrontProps [i] != null)
					Grid.FrontProps [i].Cleanup ();
				if (Grid.DynamicProps [i] != null)
					Grid.DynamicProps [i].Cleanup ();
				var item = Grid.Items [i];
				if (item == null)
					continue;
				// Views are hidden before going back to their pools, and the fields are nulled so
				// a view is not returned twice.
				if (item.View != null) {
					item.View.GameObject.SetActive (false);
					MainModel.Instance.ItemPool.Push (item.View);
					item.View = null;
				}
				if (item.EffectView != null) {
					item.EffectView.GameObject.SetActive (false);
					MainModel.Instance.EffectPool.Push (item.EffectView);
					item.EffectView = null;
				}
				Grid.Items [i] = null;
			}
			Selection = Point.Invalid;
			MainModel.Instance.Selection.gameObject.SetActive (false);
			ResetHint ();
		}
	}
}
