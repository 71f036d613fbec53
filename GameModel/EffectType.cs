/*
 * Cell effect kinds, stored in SerializedCell and tallied in GameData.EffectCount.
 */
namespace GameModel
{
    public enum EffectType
    {
        None = 0,
        NineCells = 1,
        Horizontal = 2,
        Random = 7,
        Vertical = 8,
        BothLines = 10,
        HyperColor = 100
    }
}
