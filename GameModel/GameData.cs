/*
 * Captures the state of one game: its level, limits, score, counters and a flattened snapshot of
 * the grid, serialized with protobuf-net. PlayerData.NewGame creates it through the internal
 * constructor, which seeds the three mana kinds at zero. The parameterless constructor only
 * creates empty collections. SetupCells later copies the live grid from an IGridModel into Cells.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class GameData
    {
        [ProtoMember(1)]
        public int GameVersionCode;

        [ProtoMember(100)]
        public int GameId;

        [ProtoMember(200)]
        public string LevelId;

        [ProtoMember(250)]
        public int FieldIndex;

        [ProtoMember(300)]
        public int SwapLimit;

        [ProtoMember(400)]
        public float TimeLimit;

        [ProtoMember(500)]
        public long Score;

        [ProtoMember(525)]
        public int ItemsConsumed;

        [ProtoMember(535)]
        public readonly Dictionary<ManaType, int> Mana;

        [ProtoMember(550)]
        public readonly Dictionary<int, int> CollectedItems;

        [ProtoMember(575)]
        public int Coins;

        [ProtoMember(600)]
        public readonly Dictionary<EffectType, int> EffectCount;

        [ProtoMember(700)]
        public SerializedCell[] Cells;

        [ProtoMember(800)]
        public bool HyperColorCreated;

        public GameData()
        {
            EffectCount = new Dictionary<EffectType, int>();
            Cells = new SerializedCell[0];
            CollectedItems = new Dictionary<int, int>();
            Mana = new Dictionary<ManaType, int>();
        }

        internal GameData(int gameVersionCode, int gameId, string levelId, int swapLimit, float timeLimit)
        {
            GameId = gameId;
            LevelId = levelId;
            GameVersionCode = gameVersionCode;
            SwapLimit = swapLimit;
            TimeLimit = timeLimit;
            Score = 0;
            EffectCount = new Dictionary<EffectType, int>();
            CollectedItems = new Dictionary<int, int>();
            Mana = new Dictionary<ManaType, int>();
            Mana.Add(ManaType.Gray, 0);
            Mana.Add(ManaType.Red, 0);
            Mana.Add(ManaType.Blue, 0);
            Cells = new SerializedCell[0];
        }

        public void SetupCells(IGridModel gridModel)
        {
            // A null grid leaves the previous snapshot in Cells untouched.
            if (gridModel == null)
                return;
            var width = gridModel.Width;
            var height = gridModel.Height;
            // The array is reallocated only when the cell count changes; otherwise it is reused
            // and every slot is overwritten below. A grid that is 0 wide or 0 high yields an empty
            // array.
            if (Cells.Length != width * height)
                Cells = new SerializedCell[width * height];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    // Cells are row-major: on a 4-wide grid, cell (1,2) lands at index 2*4+1 = 9.
                    // The ref local writes the returned struct straight into that array slot.
                    ref var serializedCell = ref Cells[y * width + x];
                    serializedCell = gridModel.GetCell(x, y);
                }
        }
    }
}
