/*
 * Mana kinds; a new GameData seeds Gray, Red and Blue at zero.
 */
namespace GameModel
{
    public enum ManaType
    {
        None = 0,
        Gray = 100,
        Blue = 200,
        Red = 300,
    }
}
