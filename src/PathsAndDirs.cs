/*
 * Returns folder paths one level above Application.dataPath. The data and save folders are created
 * if missing before being returned, while the settings path is that parent folder itself and is
 * not checked.
 */
using UnityEngine;
using System.IO;

namespace Brinetor {
    public class PathsAndDirs : MonoBehaviour {
        public static string DataPath() {
            // dataPath plus /../ resolves to the folder that contains the game's data folder.
            string directory = Application.dataPath + "/../data/";
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        public static string SavePath() {
            string directory = Application.dataPath + "/../save/";
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        public static string SettingsPath() {
            string directory = Application.dataPath + "/../";
            return directory;
        }
    }
}
