/*
 * On start, replaces a text label's contents with a file read from the data directory.
 */
using TMPro;
using UnityEngine;
using System.IO;

namespace Brinetor
{
    public class LoadTextFromFile : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public string file;

        void Start()
        {
            // The file name is appended directly to DataPath() with no separator added, and any
            // read error is thrown out of Start.
            text.text = File.ReadAllText(PathsAndDirs.DataPath() + file);
        }
    }
}
