/*
 * Holds the root of one saved profile: file and user name, a game id counter, the player's data,
 * some integer codes and interstitial settings, all serialized with protobuf-net by their numeric
 * member tags. Changing a tag number stops older saved data from mapping onto that field. After
 * reading, UpdateAfterDeserialization must be called so that Player is never null.
 */
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class Database
    {
        [ProtoMember(100)]
        public int VersionCode;

        [ProtoMember(110)]
        public int DatabaseVersion;

        [ProtoMember(200)]
        public string FileName;

        [ProtoMember(300)]
        public string UserName;

        [ProtoMember(400)]
        public int GameIdCycle;

        [ProtoMember(500)]
        public PlayerData Player;

        [ProtoMember(600)]
        public bool FacebookAutoLogin;

        [ProtoMember(2000)]
        public int Code1;

        [ProtoMember(2001)]
        public int Code2;

        [ProtoMember(2002)]
        public int Code3;

        [ProtoMember(2003)]
        public int InterstitialRotation;

        [ProtoMember(2004)]
        public bool InterstitialEnabled;

        public const int DatabaseVersionCode = 1;

        public Database()
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one turns interstitials on; Player stays null
        /// until UpdateAfterDeserialization runs.
        /// </summary>
        public Database(string fileName, string userName)
        {
            FileName = fileName;
            UserName = userName;
            InterstitialEnabled = true;
        }

        /// <summary>
        /// A stream without a Player gets a freshly initialized PlayerData with default settings
        /// and zeroed boosters.
        /// </summary>
        public void UpdateAfterDeserialization()
        {
            if (Player == null)
                Player = new PlayerData(true);
        }
    }
}
