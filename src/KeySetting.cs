/*
 * Lets a settings row rebind one key. Change makes this instance the single static waitingForInput
 * target and shows a prompt. While this instance is the target, Update scans every KeyCode for one
 * that is held, cancels on Escape or on a mouse button when mice are not allowed, and checks the
 * key against the other bindings before storing it and calling settingMenuItem.ChangeValue.
 */
using UnityEngine;
using TMPro;

namespace Brinetor
{
    public class KeySetting : MonoBehaviour
    {
        private KeyCode _keyCode;

        /// <summary>
        /// Setting the key also writes its name into the label.
        /// </summary>
        public KeyCode keyCode
        {
            get
            {
                return _keyCode;
            }
            set
            {
                _keyCode = value;
                keyText.text = _keyCode.ToString();
            }
        }

        public TextMeshProUGUI keyText;

        /// <summary>
        /// Static, so only one row waits at a time; calling Change on another row takes over.
        /// </summary>
        public static KeySetting waitingForInput;

        public SettingMenuItem settingMenuItem;

        public bool allowMouse;

        public void Change()
        {
            waitingForInput = this;
            keyText.text = Localize.Translate("Press new key");
        }

        void Update()
        {
            if (waitingForInput == this)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    keyText.text = _keyCode.ToString();
                    waitingForInput = null;
                    return;
                }

                if (Input.anyKey)
                {
                    // The first held code in enum order decides the result.
                    foreach (KeyCode code in System.Enum.GetValues(typeof(KeyCode)))
                    {
                        if (Input.GetKey(code))
                        {
                            if (allowMouse == false)
                            {
                                // A mouse button cancels the rebinding and restores the old label,
                                // without reporting an invalid key.
                                if (code == KeyCode.Mouse0 || code == KeyCode.Mouse1 || code == KeyCode.Mouse2)
                                {
                                    keyText.text = _keyCode.ToString();
                                    waitingForInput = null;
                                    return;
                                }
                            }

                            if (CheckValidity(code))
                            {
                                keyCode = code;
                                settingMenuItem.ChangeValue();
                                waitingForInput = null;
                                return;
                            }
                            else
                            {
                                // An invalid key leaves the row waiting, so the player can try
                                // another key.
                                keyText.text = Localize.Translate("Invalid key!");
                                return;
                            }
                        }
                    }         
                }
            }
        }

        /// <summary>
        /// Escape is never accepted. Re-choosing the current key is always accepted, which also
        /// keeps this row's own entry from counting as a conflict. Otherwise any other row already
        /// bound to the key rejects it.
        /// </summary>
        bool CheckValidity(KeyCode key)
        {
            if (key == KeyCode.Escape) return false;
            if (key == _keyCode) return true;
            foreach (SettingMenuItem item in GameManager.instance.settingsMenu.settingItems)
            {
                if (item.keySetting != null)
                {
                    if (item.keySetting.keyCode == key)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
