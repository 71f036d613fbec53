/*
 * Tracks the list of local profiles, each a file name paired with a display name, and which one is
 * selected, serialized with protobuf-net. After deserialization, UpdateAfterDeserialization
 * guarantees at least one profile: an empty list gets a default "player.data"/"Player" entry,
 * which also becomes the selection.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class UserModel
    {
        [ProtoMember(100)]
        public int VersionCode;

        [ProtoMember(200)]
        public readonly List<UserName> UserNames;

        [ProtoMember(300)]
        public UserName SelectedDatabase;

        [ProtoMember(2000)]
        public int Code1;

        [ProtoMember(2001)]
        public int Code2;

        [ProtoMember(2002)]
        public int Code3;

        [ProtoMember(2003)]
        public int InterstitialRotation;

        public const int GameVersionCode = 1;
        public const int SerialVersionCode = 1;

        public UserModel()
        {
            UserNames = new List<UserName>();
        }

        /// <summary>
        /// With false it returns before assigning anything; with true it stamps the version and
        /// creates an empty name list.
        /// </summary>
        public UserModel(bool initializeNew)
        {
            if (!initializeNew)
                return;
            VersionCode = GameVersionCode;
            UserNames = new List<UserName>();
        }

        /// <summary>
        /// When names already exist, SelectedDatabase is left exactly as it was deserialized.
        /// </summary>
        public void UpdateAfterDeserialization()
        {
            if (UserNames.Count == 0)
                UserNames.Add(SelectedDatabase = new UserName("player.data", "Player"));
        }
    }

    [ProtoContract]
    public class UserName
    {
        [ProtoMember(100)]
        public string FileName;

        [ProtoMember(200)]
        public string Name;

        /// <summary>
        /// Needed for deserialization; both fields stay null until they are read.
        /// </summary>
        public UserName()
        {
        }

        public UserName(string fileName, string name)
        {
            FileName = fileName;
            Name = name;
        }
    }
}
