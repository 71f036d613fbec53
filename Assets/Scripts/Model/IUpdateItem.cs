namespace Assets.Scripts.Model
{
	/// <summary>
	/// Something the grid updates each frame through its UpdateList, and cleans up with the board.
	/// </summary>
	public interface IUpdateItem
	{
		void Update (float deltaTime);

		void Cleanup ();
	}
}
