/*
 * Tints a dress for each instance of this component. The Color0 and Color1 setters forward shader
 * colors to the subclass through SetColorProperty. The ColorblendTexture setter applies the chosen
 * colorblend texture as _MainTex and a shirt texture as _ShirtTex. Awake picks the
 * MaterialSwitcher and reads the shirt texture ids from the game edition's dress configuration.
 * MergeTextures bakes the tinted main, detail and shirt layers of material 3 into one texture and
 * assigns it back to every material.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Globals;
using AssetStreaming;
using Geometry;
using LightmapTransfer;

[RequireComponent(typeof(MaterialSwitcher))]
public abstract class DressCustomizer : MonoBehaviour
{
    /// <summary>
    /// Indexed by ColorblendTexture; an out-of-range index only logs an error and skips _MainTex.
    /// </summary>
    public List<Texture2D> ColorblendTextures;
    
    /// <summary>
    /// First color
    /// </summary>
    protected Color primaryColor;
    /// <summary>
    /// Second color
    /// </summary>
    protected Color secondaryColor;

    /// <summary>
    /// Index of the colorblend texture
    /// </summary>
    protected int colorblendIndex;
    /// <summary>
    /// Texture to be used on the clothes
    /// </summary>
    protected Texture2D shirtTexture;
    /// <summary>
    /// Name of the shirt texture
    /// </summary>
    protected string shirtTextureId;
    /// <summary>
    /// Filled in Awake from the dress configuration and looked up by the colorblend index;
    /// Dictionary.Add throws on a duplicate DressId.
    /// </summary>
    protected Dictionary<int, string> shirtTextureIds = new Dictionary<int, string>();
    /// <summary>
    /// Assigned in Awake only when exactly one MaterialSwitcher qualifies; while null,
    /// SetTextureProperty and MergeTextures do nothing.
    /// </summary>
    protected MaterialSwitcher materialSwitcher;

    /// <summary>
    /// Subclasses apply the named shader color, for example _Color or _SecColor.
    /// </summary>
    protected abstract void SetColorProperty(string attribName, Color color);

    /// <summary>
    /// First color
    /// </summary>
    public Color Color0
    {
        get { return this.primaryColor; }
        
        set
        {
            this.primaryColor = value;
            // The field is stored first, so the getter read here already returns the new color.
            this.SetColorProperty("_Color", this.Color0);
        }
    }

    /// <summary>
    /// Second color
    /// </summary>
    public Color Color1
    {
        get
        {
            return this.secondaryColor;
        }

        set
        {
            this.secondaryColor = value;
            this.SetColorProperty("_SecColor", this.Color1);
        }
    }

    /// <summary>
    /// Index of the colorblend texture
    /// </summary>
    public int ColorblendTexture
    {
        get
        {
            return this.colorblendIndex;
        }
        
        set
        {
            this.colorblendIndex = value;
            if (this.ColorblendTexture >= 0 && this.ColorblendTexture < this.ColorblendTextures.Count)
            {
                this.SetTextureProperty("_MainTex", ColorblendTextures[ColorblendTexture]);
            }
            else
            {
                Global.LogErrorMessage("There is no ColorblendTexture with index " + this.ColorblendTexture, gameObject);
            }
            // The default shirt texture is loaded on first use and cached; if loading fails, the
            // setter returns without touching _ShirtTex and retries on the next set.
            if (!string.IsNullOrEmpty(this.shirtTextureId))
            {
                if (this.shirtTexture == null)
                {
                    this.shirtTexture = AssetBundleManager.LoadTrackedAsset(null, this.shirtTextureId) as Texture2D;
                    if (this.shirtTexture == null)
                    {
                        return;
                    }
                }
                if (this.shirtTexture != null)
                {
                    Texture2D tex = this.shirtTexture;
                    string texName = tex.name;
                    // A per-index override is loaded again on every set and never cached; for
                    // example, index 2 mapped to id "X" applies X, and an unmapped index uses the
                    // cached default.
                    if (shirtTextureIds.ContainsKey(ColorblendTexture))
                    {
                        texName = shirtTextureIds[ColorblendTexture];
                        tex = AssetBundleManager.LoadTrackedAsset(null, texName) as Texture2D;
                    }
                    if (tex != null)
                    {
                        SetTextureProperty("_ShirtTex", tex);
                    }
                    else
                        Global.LogErrorMessage("Texture not found: " + texName, null);
                }
            }
        }
    }

    public void SetMainTexture(Texture2D newTexture)
    {
        for (int i = 0; i < materialSwitcher.Materials.Length; i++)
        {
            materialSwitcher.Materials[i].SetTexture("_MainTex", newTexture);
        }
    }

    public Texture2D MergeTextures()
    {
        if (materialSwitcher == null)
            return null;
        
        // Index 3 is valid because Awake only accepts switchers with more than three materials.
        Material mat = materialSwitcher.Materials[3];
        
        Texture2D texture0 = mat.GetTexture("_MainTex") as Texture2D;
        Texture2D texture1 = mat.GetTexture("_ColorDetailTex") as Texture2D;
        Texture2D texture2 = mat.GetTexture("_ShirtTex") as Texture2D;
        if (texture0 == null || texture1 == null || texture2 == null)
        {
            Global.LogErrorMessage("Cannot Merge() textures, at least one is missing", gameObject);
            return null;
        }

        int width = texture0.width;
        int height = texture0.height;

        // actual assert for same size
        bool sameSize = (width == texture1.width  &&  width == texture2.width
                      && height == texture1.height && height == texture2.height);
        // A size mismatch is only asserted, and the loop below indexes the other arrays by the
        // length of the first texture's pixels.
        Global.AssertMessage(sameSize, this.GetType().Name + ": Textures do not have the same size.");

        Color[] textureData0 = texture0.GetPixels();
        Color[] textureData1 = texture1.GetPixels();
        Color[] textureData2 = texture2.GetPixels();

        Color[] resultTextureData = new Color[textureData0.Length];

        // The main texture's channels weight Color0 against Color1; for example, r = 0.25 gives
        // 0.25*Color0.r + 0.75*Color1.r. The detail layer and then the shirt layer are composited
        // over that result using their own alpha, and the alpha is taken from the main texture.
        for (int i = 0; i < textureData0.Length; i++)
        {
            resultTextureData[i].r = textureData0[i].r*this.Color0.r + (1.0f - textureData0[i].r)*this.Color1.r;
            resultTextureData[i].g = textureData0[i].g*this.Color0.g + (1.0f - textureData0[i].g)*this.Color1.g;
            resultTextureData[i].b = textureData0[i].b*this.Color0.b + (1.0f - textureData0[i].b)*this.Color1.b;

            resultTextureData[i].r = textureData1[i].r*textureData1[i].a + resultTextureData[i].r*(1.0f - textureData1[i].a);
            resultTextureData[i].g = textureData1[i].g*textureData1[i].a + resultTextureData[i].g*(1.0f - textureData1[i].a);
            resultTextureData[i].b = textureData1[i].b*textureData1[i].a + resultTextureData[i].b*(1.0f - textureData1[i].a);

            resultTextureData[i].r = textureData2[i].r*textureData2[i].a + resultTextureData[i].r*(1.0f - textureData2[i].a);
            resultTextureData[i].g = textureData2[i].g*textureData2[i].a + resultTextureData[i].g*(1.0f - textureData2[i].a);
            resultTextureData[i].b = textureData2[i].b*textureData2[i].a + resultTextureData[i].b*(1.0f - textureData2[i].a);
            
            resultTextureData[i].a = textureData0[i].a;
        }
        
        Texture2D mergedTexture = new Texture2D(width, height, TextureFormat.RGBA32, true);
        mergedTexture.SetPixels(resultTextureData);
        // Regenerates the mipmaps and marks the texture no longer readable, so GetPixels on it
        // will fail afterwards.
        mergedTexture.Apply(true, true);

        // Replaces the colorblend _MainTex on all materials, so a later ColorblendTexture set
        // overwrites the baked result.
        this.SetMainTexture(mergedTexture);
        return mergedTexture;
    }

    /// <summary>
    /// Materials whose shader lacks the property are skipped, so mixed shaders on one switcher are
    /// tolerated.
    /// </summary>
    protected void SetTextureProperty(string propertyName, Texture texture)
    {
        if (this.materialSwitcher != null)
        {
            foreach (Material material in this.materialSwitcher.Materials)
            {
                if (material.HasProperty(propertyName))
                {
                    material.SetTexture(propertyName, texture);
                }
            }
        }
    }

    public void Awake()
    {
        // try to find switcher
        MaterialSwitcher[] switchers = gameObject.GetComponents<MaterialSwitcher>();
        List<MaterialSwitcher> relevantSwitchers = new List<MaterialSwitcher>();
        if (switchers != null)
        {
            // More than three materials are required, which matches the material index 3 that
            // MergeTextures reads.
            relevantSwitchers.AddRange(switchers.Where(t => t.Materials != null && t.Materials.Length > 3));
        }

        // With several candidates, the error is logged and none is chosen, which leaves
        // materialSwitcher null.
        if (relevantSwitchers.Count > 1)
        {
            Global.LogErrorMessage("There is more than one MaterialSwitcher with a Customizer Material on this object!", gameObject);
        }
        else if (relevantSwitchers.Count == 1)
        {
            materialSwitcher = relevantSwitchers[0];
        }

        var gameDefaults = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
        if (gameDefaults != null && gameDefaults.DressConfiguration != null)
        {
            shirtTextureId = gameDefaults.DressConfiguration.DefaultShirtTextureId;
            // An empty default id returns before shirtTextureIds is filled, so the setter never
            // applies a shirt texture.
            if (string.IsNullOrEmpty(shirtTextureId))
                return; // no texture file specified
            foreach (XmlGameShirt shirt in gameDefaults.DressConfiguration.Shirts)
            {
                shirtTextureIds.Add(shirt.DressId, shirt.TextureId);
            }
        }
    }
}
