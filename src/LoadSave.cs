using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;


namespace Brinetor
{
    /// <summary>
    /// Pairs a biome type with an integer value; both can be changed after creation.
    /// </summary>
    [System.Serializable]
    public class Diff
    {
        public Biome.BiomeType type;
        public int value;

        public Diff(Biome.BiomeType type, int value)
        {
            this.type = type;
            this.value = value;
        }

        public void SetType(Biome.BiomeType newType)
        {
            this.type = newType;
        }

        public void SetValue(int newValue)
        {
            this.value = newValue;
        }
    }
    public class LoadSave : MonoBehaviour
    {
        public SimManager simManager;

        /// <summary>
        /// toFile is a bare name: .sav is appended, and the file goes into the save folder,
        /// replacing any existing one. Does nothing when no simulation exists.
        /// </summary>
        public void Save(string toFile)
        {
            if (simManager.sim == null)
                return;

            // PrepareSave runs first so that simData holds the state to be written.
            simManager.sim.PrepareSave();


            using (Stream stream = File.Open(PathsAndDirs.SavePath() + toFile + ".sav", FileMode.Create))
            {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(stream, simManager.sim.simData);
            }

        }

        /// <summary>
        /// Takes a full path, unlike Save. The game is cleared and an empty Sim is created before
        /// the file check, so a missing file leaves an empty simulation.
        /// </summary>
        public void Load(string fromFile)
        {
            GameManager.instance.Clear();



            simManager.sim = new Sim();
            simManager.timer = 0;


            if (!File.Exists(fromFile))
            {
                Debug.LogError("File does not exist! " + fromFile);
                return;
            }


            using (Stream stream = File.Open(fromFile, FileMode.Open))
            {
                IFormatter bin1 = new BinaryFormatter();
                simManager.sim.simData = (SimData)bin1.Deserialize(stream);
            }


            // For example, 2500 units give 0.5, anything under 1500 gives 0.3, and anything over
            // 5000 gives 1.
            simManager.simStep = Mathf.Clamp(simManager.sim.simData.units.Count / 5000f, 0.3f, 1f);

            Construction.instance.FillConstructionMenu();

            // AfterLoad runs only after the construction menu has been filled.
            simManager.sim.AfterLoad();

            Music.instance.Stop();
        }


        /// <summary>
        /// Returns the full path of the most recently written .sav file, or "" when there is none
        /// or the folder cannot be read.
        /// </summary>
        public string ContinueSave()
        {
            try
            {

                string[] files = System.IO.Directory.GetFiles(PathsAndDirs.SavePath(), "*.sav");
                if (files.Length == 0)
                {
                    return "";
                }

                string[] sortedFileNames = files
                    .Select(filePath => new FileInfo(filePath))
                    .OrderBy(fileInfo => fileInfo.LastWriteTime)
                    .Select(fileInfo => fileInfo.FullName)
                    .ToArray();

                return sortedFileNames[sortedFileNames.Length - 1];

            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("An error occurred: " + e.Message);
            }

            return "";
        }


        public void Continue()
        {

            string name = ContinueSave();
            if (name != "")
                Load(name);

        }


        public void LoadIntroMission()
        {

            Load(PathsAndDirs.DataPath() + "intro.sav");
            // Set after Load, because Load replaces simData.
            simManager.sim.simData.isIntro = true;

        }
    }
}
