/*
 * Enumerates game styles, each with a fixed explicit numeric value.
 */
namespace GameModel
{
    public enum GameStyle
    {
        None = 0,
        Gems = 100
    }
}
