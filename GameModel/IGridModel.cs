/*
 * Supplies the grid size and per-cell state that GameData.SetupCells copies row by row.
 */
namespace GameModel
{
    public interface IGridModel
    {
        int Width { get; }
        int Height { get; }
        SerializedCell GetCell(int x, int y);
    }
}
