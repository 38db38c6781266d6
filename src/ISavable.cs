/*
 * Hooks an object implements to run before saving and after loading.
 */
using UnityEngine;

namespace Brinetor
{
    public interface ISavable
    {
        void BeforeSave();

        void AfterLoad();
    }
}
