using UnityEngine;
using App.Globals;

/// <summary>
/// Blends in and out the skier in different materials
/// </summary>
[RequireComponent(typeof(MaterialSwitcher))]
public class GhostAlphaBlender : MonoBehaviour 
{
    // Use this for initialization
    public void Reset()
    {
        Alpha = 1.0f;
        SetMaterial(MaterialSwitcher.EMaterial.OPAQUE);
    }

    public void Start()
    {
        if (MyTransform == null)
        {
            MyTransform = this.transform;
        }

        mMaterialSwitchers = gameObject.GetComponents<MaterialSwitcher>();        
    }

    // Update is called once per frame
	public void Update () 
    {
        if (Target == null)
        {
            return;
        }

        if (mMaterialSwitchers.Length == 0)
        {
            return;
        }

        float distanceToTarget = Vector3.Distance(MyTransform.position, Target.position);

        Alpha = 0.0f;
        MaterialSwitcher.EMaterial materialToUse = MaterialSwitcher.EMaterial.TRANSPARENT;

        //transparent behind the max distance.
        //opaque within the min distance.
        //transition between the min distance and max distance.
        if (distanceToTarget > MaxDistance)
        {
            Alpha = 1.0f;
            materialToUse = MaterialSwitcher.EMaterial.OPAQUE;
        }
        else if (distanceToTarget > MinDistance)
        {
            Alpha = (distanceToTarget - MinDistance) / (MaxDistance - MinDistance);
        }

        SetMaterial(materialToUse);
    }

    #region Helper Methods

    void SetMaterial(MaterialSwitcher.EMaterial materialType)
    {
        foreach (MaterialSwitcher materialSwitcher in mMaterialSwitchers)
        {
            MaterialSwitcher.EMaterial materialToUse = materialType;

            if (SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
            {                
                // Legacy transparency to fade out spy skier
                // However, will cause other glitches on the graphics card
                materialToUse = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
            }

            bool mobileMode = Global.TargetPlatform == MagicPlatform.MOBILE;
            materialSwitcher.SetMaterial(materialToUse, Alpha != 0 || !mobileMode);

            if (materialToUse != MaterialSwitcher.EMaterial.OPAQUE)
            {
                int transparentTypeIndex = (int)materialToUse;

                if (materialSwitcher.Materials[transparentTypeIndex].HasProperty("_Color"))
                {
                    Color c = materialSwitcher.Materials[transparentTypeIndex].color;
                    materialSwitcher.Materials[transparentTypeIndex].color = new Color(c.r, c.g, c.b, Alpha);
                }
                else if (materialSwitcher.Materials[transparentTypeIndex].HasProperty("_DiffuseColor"))
                {
                    Color c = materialSwitcher.Materials[transparentTypeIndex].GetColor("_DiffuseColor");
                    materialSwitcher.Materials[transparentTypeIndex].SetColor("_DiffuseColor", new Color(c.r, c.g, c.b, Alpha));
                }
            }
        }
    }

    #endregion

    #region Members

    /// <summary>
    /// Transform of object which this blender is attached to
    /// </summary>
    public Transform MyTransform;
    public Transform Target;

    public float MaxDistance = 10f;
    public float MinDistance = 3f;
    float mAlpha = 0f;

    /// <summary>
    /// Alpha of material
    /// </summary>
    public float Alpha
    {
        get { return mAlpha; }
        private set { mAlpha = value; }
    }

    MaterialSwitcher[] mMaterialSwitchers;

    #endregion       
}
