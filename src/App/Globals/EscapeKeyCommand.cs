/*
 * Key binding fixed to the Escape key, with repeat turned off.
 */
using UnityEngine;

namespace App.Globals
{
    public class EscapeKeyCommand : KeyBindingBase
    {
        public EscapeKeyCommand()
        {
            this.key = KeyCode.Escape;
            this.repeated = false;
        }
    }
}
