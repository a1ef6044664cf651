using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Globals;


public class MaterialSwitcher : MonoBehaviour
{
    public enum EMaterial
    {
        OPAQUE,
        TRANSPARENT,
        TRANSPARENT_LEGACY,
        CUSTOMIZER,
    }

    // Use this for initialization
    public void Awake()
    {
        for (int i = 0; i < Materials.Length; ++i)
        {
            //make a copy of each material because we might mess with them in the code.
            //we don't want to change the asset, instead we only want to change the copy
            if (Materials[i] != null)
            {
                Materials[i] = new Material(Materials[i]);
            }
        }
    }

    public Material GetActiveMaterial()
    {
        if (mCurrentMaterialIndex < 0)
        {
            return OriginalMaterial;
        }

        return Materials[mCurrentMaterialIndex];        
    }

    public void OnDestroy()
    {        
        for (int i = 0; i < Materials.Length; ++i)
        {            
            if (Materials[i] != null)
            {                
                Destroy(Materials[i]);
                Materials[i] = null;
            }
        }
    }

	// Use this for initialization
	public void Start ()
    {         
        if (mCurrentMaterialIndex == -1)
        {
            //this should only happen if we didn't set the material switcher, if we never set it, we are opaque.
            SetMaterial(EMaterial.OPAQUE, true);
        }
    }

    /// <summary>
    /// Sets the material and in turn enables or disables renderers that are found in child objects.
    /// </summary>
    public void SetMaterial(EMaterial materialType, bool enabled)
    {
        mCurrentMaterialIndex = (int)materialType;

        if (mCurrentMaterialIndex < 0 || mCurrentMaterialIndex >= Materials.Length)
        {
            Global.LogErrorMessage(name + " is missing Materials. Trying to access at index " + mCurrentMaterialIndex, gameObject);
            return;
        }        

        if (OriginalMaterial == Materials[mCurrentMaterialIndex] && mIsMaterialSwitcherEnabled == enabled)
        {
            return; // stop calculation to improve performance 
        }

        mIsMaterialSwitcherEnabled = enabled;

        #region Find all old shared materials

        System.Collections.Generic.Stack<Transform> allChildren = new System.Collections.Generic.Stack<Transform>();
        allChildren.Push(this.transform);
        
        while (allChildren.Count > 0)
        {
            Transform transformTemp = allChildren.Pop();

            //push all the children for the next iteration, until there are none left
            for (int i = 0; i < transformTemp.childCount; ++i)
            {
                allChildren.Push(transformTemp.GetChild(i));
            }

            GameObject obj = transformTemp.gameObject;

            if (obj == null)
            {
                continue;
            }

            if (obj.renderer)
            {                
                if (obj.transform.parent)
                {
                    GameObject parentObject = obj.transform.parent.gameObject;
                    LevelOfDetail parentLod = parentObject.GetComponent<LevelOfDetail>();

                    if (parentLod)
                    {
                        parentLod.enabled = enabled;
                        parentLod.Reset();
                    }
                }

                obj.renderer.enabled = enabled;

                if (obj.renderer.sharedMaterial == OriginalMaterial)
                {
                    obj.renderer.sharedMaterial = Materials[mCurrentMaterialIndex];
                }

                if (!mLayerForObject.ContainsKey(obj))
                {
                    mLayerForObject.Add(obj, obj.layer);
                }

                obj.layer = (materialType == EMaterial.OPAQUE || materialType == MaterialSwitcher.EMaterial.CUSTOMIZER) ? mLayerForObject[obj] : 20;
            }
        }

        #endregion
        
        OriginalMaterial = Materials[mCurrentMaterialIndex];        
    }

    #region Members

    public Material OriginalMaterial;
    public Material[] Materials;
    Dictionary<GameObject, int> mLayerForObject = new Dictionary<GameObject, int>();
    int mCurrentMaterialIndex = -1;
    bool mIsMaterialSwitcherEnabled = false;
    #endregion
}
