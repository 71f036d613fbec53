/*
 * Lists every BoosterType except None. PlayerData.FillBoosters walks this array to seed a zero
 * count and an inactive flag for each booster.
 */
namespace GameModel
{
    public static class BoosterTools
    {
        public static BoosterType[] All = new BoosterType[]
        {
            BoosterType.Shuffle,
            BoosterType.Moves,
            BoosterType.RemoveItem,
            BoosterType.Hypercolor,
            BoosterType.Horizontal,
            BoosterType.Vertical,
            BoosterType.BothLines
        };
    }
}
