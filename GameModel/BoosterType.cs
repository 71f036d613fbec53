/*
 * Booster kinds, used as keys in PlayerData's booster count and activation maps.
 */
namespace GameModel
{
    public enum BoosterType
    {
        None = 0,
        Shuffle = 100,
        Moves = 200,
        RemoveItem = 300,
        Hypercolor = 400,
        Horizontal = 500,
        Vertical = 600,
        BothLines = 700,
    }
}
