/*
 * Load-game menu that reuses the MenuLoadSave save-file listing unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Brinetor
{
    public class MenuLoadGame : MenuLoadSave
    {
    }
}
