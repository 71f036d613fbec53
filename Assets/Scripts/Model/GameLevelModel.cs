namespace Assets.Scripts.Model
{
	/// <summary>
	/// One level: its swap limit, the swap counts for three and two stars, and its fields of props,
	/// each 64 characters, row 0 first.
	/// </summary>
	public class GameLevelModel
	{
		public string LevelId;
		public int LevelNumber;
		public int SwapLimit;
		public int BestSwapCount;
		public int GoodSwapCount;
		public string[] Fields;
	}
}
