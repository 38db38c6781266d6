/*
 * Save dialog: each FixedUpdate shows the save button only while the typed name is valid, and
 * NewSave writes the save and closes the panel. A name is valid when it has non-whitespace text,
 * no invalid filename characters, and no .sav file of that name already exists.
 */
using UnityEngine;
using TMPro;
using System;
using System.IO;

namespace Brinetor
{
    public class MenuSaveGame : MenuLoadSave
    {
        public GameObject saveButton;
        public TMP_InputField inputField;

        private void FixedUpdate()
        {
            saveButton.SetActive(ValidFile());
        }

        public void NewSave()
        {
            if (!ValidFile()) return;

            SimManager.instance.loadSave.Save(inputField.text);
            gameObject.SetActive(false);
        }

        private bool ValidFile()
        {
            if (String.IsNullOrEmpty(inputField.text))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(inputField.text))
            {
                return false;
            }

            // E.g. typing "base" checks for base.sav in the save folder.
            string fileName = inputField.text + ".sav";

            // Check we have a string
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            // Existing saves are never overwritten from this dialog.
            if (File.Exists(Path.Combine(PathsAndDirs.SavePath(), fileName)))
            {
                return false;
            }

            return true;
        }

        private void OnEnable()
        {
            // Clearing on open hides the save button until a name is typed.
            inputField.text = "";
        }
    }
}
