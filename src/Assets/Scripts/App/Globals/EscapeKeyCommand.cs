using UnityEngine;

namespace App.Globals
{
    public class EscapeKeyCommand : KeyBindingBase
    {
        public EscapeKeyCommand()
        {
            this.Yw = KeyCode.Escape;
            this.YW = false;
        }
    }
}
