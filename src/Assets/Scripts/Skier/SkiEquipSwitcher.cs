/*
 * Swaps the main texture on the materials of every MaterialSwitcher on this object and can tint
 * those materials from a colour lookup texture. OriginalTexture tracks the texture currently
 * applied, so each swap only changes materials that still show the previous choice.
 */
using System.Collections.Generic;

using App.Globals;

using UnityEngine;

[RequireComponent(typeof(MaterialSwitcher))]
public class SkiEquipSwitcher : MonoBehaviour
{
    #region FIELDS

    public Texture OriginalTexture;

    public Texture SkiColorLookupTex;

    public List<Texture> Textures;

    MaterialSwitcher[] m_materialSwitchers;

    #endregion FIELDS

    #region METHODS

    public void SetTextureIndex(int idx)
    {
        if (m_materialSwitchers == null)
        {
            // Cached on first use, and SetTextureAndTint relies on this call having filled it.
            m_materialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
        }

        if (idx < 0 || idx >= Textures.Count)
        {
            Global.Fail("SkiEquipSwitcher: invalid idx");
            return;
        }

        foreach (MaterialSwitcher m in m_materialSwitchers)
        {
            foreach (Material mat in m.Materials)
            {
                if (mat.mainTexture == OriginalTexture)
                {
                    mat.mainTexture = Textures[idx];
                }
            }
        }

        // Later swaps and the tint step match materials against this new texture.
        OriginalTexture = Textures[idx];
    }

    public void SetTextureAndTint(int idx, float skierTimeLeft, float skierMaxTimeLeft, float type)
    {
        SetTextureIndex(idx);

        if (SkiColorLookupTex == null)
        {
            return;
        }

        var tex = SkiColorLookupTex as Texture2D;
        if (tex == null)
        {
            return;
        }

        // When the time left equals the maximum, the lookup samples x 0.5, and one unit below the
        // maximum it samples x 0.
        float x = (1.0f + (skierTimeLeft - skierMaxTimeLeft))/2.0f;
        // The type value is used directly as the vertical lookup coordinate.
        float y = type;

        Color col = tex.GetPixelBilinear(x, y);

        foreach (MaterialSwitcher m in m_materialSwitchers)
        {
            foreach (Material mat in m.Materials)
            {
                if (mat.mainTexture == OriginalTexture && mat.HasProperty("_Color"))
                {
                    mat.SetColor("_Color", col);
                }
            }
        }
    }
    #endregion METHODS
}
