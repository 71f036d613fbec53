/*
 * Lists tutorial identifiers, which serve as keys in PlayerData.CompletedTutorials to record
 * completion. The values are explicit, so stored numbers keep their meaning as members are added,
 * while renumbering a member would remap saved progress.
 */
namespace GameModel
{
    public enum TutorialType
    {
        None = 0,
        Swap = 100,
        PowerUp = 200,
        Hyperstar = 400,
        BoosterRemove = 500,
        BoosterShuffle = 600,
        BoosterMoves = 700,
        Shop = 800,
        Block = 900,
        Collect = 1000,
        PreGameBoosters = 1100,
        Welcome = 1200,
        Lock = 1300,
        LockVictory = 1310,
        Skull = 1400,
        SkullVictory = 1410,
        Time = 1500,
        Spider = 1600,
        SpiderVictory = 1610,
        GrayGolem = 1700,
        BlueGolem = 1800,
        Moves = 1900,
        PowerVertical = 2000,
        PowerHorizontal = 2010,
        PowerNineCells = 2020,
        Hole = 3000,
    }
}
