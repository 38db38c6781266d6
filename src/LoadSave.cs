/*
 * Writes the running simulation's data to a binary save file, reads it back, and finds the newest
 * save to continue from. Save asks the sim to prepare and then serializes its data. Load clears
 * the game, makes a fresh Sim, and deserializes through a binder that limits which types a file
 * may name. It then resets step size, menu, sim state and music. Continue and the intro mission
 * both go through Load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;


namespace Brinetor
{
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
        /// A save may name only the game's and the engine's own types, and the primitives and
        /// generic collections that hold them; any other type in the file stops the load.
        /// </summary>
        class SaveBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                // Passing true makes an unresolvable name throw here, so Allowed never receives
                // null.
                System.Type type = System.Type.GetType(typeName + ", " + assemblyName, true);
                if (!Allowed(type))
                    throw new SerializationException("A save may not hold " + type);
                return type;
            }

            static bool Allowed(System.Type type)
            {
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                // A generic type passes only if every type argument passes too; for example, a
                // Dictionary<string, T> passes only when T does.
                if (type.IsGenericType && !type.GetGenericArguments().All(Allowed))
                    return false;
                return type.Assembly == typeof(SimData).Assembly || type.Assembly == typeof(Vector3).Assembly || type.IsPrimitive || type == typeof(string)
                    || (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic");
            }
        }

        public void Save(string toFile)
        {
            if (simManager.sim == null)
                return;

            simManager.sim.PrepareSave();


            // Save takes a bare name and adds the folder and ".sav" itself, whereas Load expects a
            // full path; FileMode.Create overwrites an existing save of the same name.
            using (Stream stream = File.Open(PathsAndDirs.SavePath() + toFile + ".sav", FileMode.Create))
            {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(stream, simManager.sim.simData);
            }

        }

        public void Load(string fromFile)
        {
            // Clearing and creating the new Sim happen before the existence check, so a missing
            // file still leaves the previous game cleared.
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
                bin1.Binder = new SaveBinder();
                simManager.sim.simData = (SimData)bin1.Deserialize(stream);
            }


            // Scales the step with unit count and clamps it to 0.3 to 1: 1000 units gives 0.2, so
            // 0.3; 4000 gives 0.8; 10000 gives 2, so 1.
            simManager.simStep = Mathf.Clamp(simManager.sim.simData.units.Count / 5000f, 0.3f, 1f);

            Construction.instance.FillConstructionMenu();

            simManager.sim.AfterLoad();

            Music.instance.Stop();
        }


        public string ContinueSave()
        {
            try
            {

                string[] files = System.IO.Directory.GetFiles(PathsAndDirs.SavePath(), "*.sav");
                if (files.Length == 0)
                {
                    return "";
                }

                // Sorted oldest to newest by last write time, so the last entry is the most
                // recently written save.
                string[] sortedFileNames = files
                    .Select(filePath => new FileInfo(filePath))
                    .OrderBy(fileInfo => fileInfo.LastWriteTime)
                    .Select(fileInfo => fileInfo.FullName)
                    .ToArray();

                return sortedFileNames[sortedFileNames.Length - 1];

            }
            catch (System.Exception e)
            {
                // Any failure while listing or reading files is printed and falls through to the
                // empty result.
                System.Console.WriteLine("An error occurred: " + e.Message);
            }

            return "";
        }


        public void Continue()
        {

            string name = ContinueSave();
            // An empty string means no save was found, so nothing is loaded.
            if (name != "")
                Load(name);

        }


        public void LoadIntroMission()
        {

            Load(PathsAndDirs.DataPath() + "intro.sav");
            // The flag is set after Load returns, so AfterLoad sees whatever value the intro file
            // stored.
            simManager.sim.simData.isIntro = true;

        }
    }
}
