using UnityEngine;

namespace App.Globals
{
    public class KeyCommand : KeyBindingBase
    {
        public KeyCommand(KeyCode key)
        {
            this.Yw = key;
            this.YW = false;
        }
    }
}
