using System.IO;
using GameModel;
using ProtoBuf;
using UnityEngine;

namespace Assets.Scripts.Common {
    /// <summary>
    /// The saved data in Application.persistentDataPath: user.data holds the UserModel, whose
    /// selected profile names the file of the Database. Both are protobuf-net binaries.
    /// </summary>
    public static class Persistence {
        private const string UserFileName = "user.data";

        private static UserModel user;
        private static Database database;

        /// <summary>
        /// Loaded on first use.
        /// </summary>
        public static Database Database {
            get {
                if (database == null) {
                    Load();
                }

                return database;
            }
        }

        /// <summary>
        /// Reads the user and its database from disk; a missing file gives a new one.
        /// </summary>
        public static void Load() {
            user = Read<UserModel>(UserFileName) ?? new UserModel(true);
            user.UpdateAfterDeserialization();
            var selected = user.SelectedDatabase ?? user.UserNames[0];
            database = Read<Database>(selected.FileName) ?? new Database(selected.FileName, selected.Name);
            database.UpdateAfterDeserialization();
        }

        public static void SaveUser() {
            if (database == null) {
                Load();
            }

            Write(UserFileName, user);
            SaveDatabase();
        }

        public static void SaveDatabase() {
            Write(Database.FileName, Database);
        }

        /// <summary>
        /// A deep copy through the serializer.
        /// </summary>
        public static T Clone<T>(T value) {
            return Serializer.DeepClone(value);
        }

        private static T Read<T>(string fileName) where T : class {
            var path = Path.Combine(Application.persistentDataPath, fileName);
            if (!File.Exists(path)) {
                return null;
            }

            using (var stream = File.OpenRead(path)) {
                return Serializer.Deserialize<T>(stream);
            }
        }

        private static void Write<T>(string fileName, T value) {
            Directory.CreateDirectory(Application.persistentDataPath);
            var path = Path.Combine(Application.persistentDataPath, fileName);
            using (var stream = File.Create(path)) {
                Serializer.Serialize(stream, value);
            }
        }
    }
}
