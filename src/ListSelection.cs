/*
 * A left and right picker over a fixed list of strings.
 */
using UnityEngine;
using TMPro;

namespace Brinetor
{
    public class ListSelection : MonoBehaviour
    {
        public string[] list;
        public TextMeshProUGUI line;
        public bool localize = true;

        private int _index;
        public int index
        {
            get => _index;
            // Values are clamped to the list range, so Left at 0 and Right at the last entry stay
            // put. The label is translated when localize is set.
            set
            {
                _index = Mathf.Clamp(value, 0, list.Length - 1);
                if (localize)
                    line.text = Localize.Translate(list[_index]);
                else
                    line.text = list[_index];
            }
        }

        public void Left()
        {
            index--;
        }

        public void Right()
        {
            index++;
        }
    }
}
