/*
 * Looks up key in the string table "MachinefallLocals" for the current locale and passes arguments
 * through for formatting.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Components;
using UnityEngine.Localization;


namespace Brinetor
{
    public class Localize : MonoBehaviour
    {
        public StringTable stringTable;

        public static string Translate(string key, params object[] arguments)
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString("MachinefallLocals",key,arguments);
        }


    }
}
