/*
 * Holds a list of per-game score rows, each tagged with a version, game id, date and score.
 * ScoreRow.RowComparer orders the rows with the newer game version first, then the higher score.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class ScoreData
    {
        [ProtoMember(100)]
        public List<ScoreRow> Rows;

        public ScoreData()
        {
            Rows = new List<ScoreRow>();
        }
    }

    [ProtoContract]
    public class ScoreRow
    {
        [ProtoMember(1)]
        public int GameVersionCode;

        [ProtoMember(100)]
        public int GameId;

        [ProtoMember(200)]
        public DateTime Date;

        [ProtoMember(300)]
        public long Score;

        public static readonly IComparer<ScoreRow> RowComparer = new Comparer();

        private class Comparer : IComparer<ScoreRow>
        {
            /// <summary>
            /// The comparison is reversed to sort descending and expects two non-null rows. For
            /// example, (v1,50), (v1,80), (v2,10) sort as (v2,10), (v1,80), (v1,50); equal version
            /// and score compare as 0.
            /// </summary>
            public int Compare(ScoreRow x, ScoreRow y)
            {
                var version = y.GameVersionCode.CompareTo(x.GameVersionCode);
                if (version != 0)
                    return version;
                return y.Score.CompareTo(x.Score);
            }
        }
    }
}
