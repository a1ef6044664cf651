/*
 * Key binding for a caller-chosen KeyCode, with repeat turned off.
 */
using UnityEngine;

namespace App.Globals
{
    public class KeyCommand : KeyBindingBase
    {
        public KeyCommand(KeyCode key)
        {
            this.key = key;
            this.repeated = false;
        }
    }
}
