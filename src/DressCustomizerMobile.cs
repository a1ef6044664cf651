/*
 * Sets a named color on every material in materialSwitcher whose shader declares that property,
 * and does nothing when materialSwitcher is null.
 */
using UnityEngine;

public class DressCustomizerMobile : DressCustomizer
{
    protected override void SetColorProperty(string name, Color col)
    {
        if (materialSwitcher != null)
        {
            foreach (Material m in materialSwitcher.Materials) 
            {
                if (m.HasProperty(name))
                    m.SetColor(name, col);
            }
        }

    }
}
