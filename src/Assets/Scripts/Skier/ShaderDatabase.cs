/*
 * Shows every distinct material used under the topmost ancestor of this object on a primitive cube
 * parented to the main camera, so the materials can be viewed together; DestroyPreviews removes
 * the cubes made by the latest CreateMaterialPreviews call. Previews are built only when the
 * hierarchy has renderers with materials and exactly one object tagged MainCamera has an enabled
 * Camera component.
 */
using System;
using System.Collections.Generic;

using App.Globals;

using UnityEngine;

public class ShaderDatabase : MonoBehaviour
{
    #region FIELDS

    /// <summary>
    /// Preview cubes from the latest CreateMaterialPreviews run, one per material in collection
    /// order; null until previews have been created.
    /// </summary>
    GameObject[] m_debugQuads;

    #endregion FIELDS

    #region METHODS

    public void DestroyPreviews()
    {
        if (m_debugQuads != null)
        {
            foreach (GameObject debugQuad in m_debugQuads)
            {
                UnityEngine.Object.Destroy(debugQuad);
            }
        }
    }

    public void CreateMaterialPreviews()
    {

        // traverse upwards to find the top GameObject of this bundle
        GameObject bundleObj = gameObject;

        // Starting from the root makes the renderer search cover sibling branches of the bundle,
        // not only this object's children.
        while(bundleObj.transform.parent != null)
        {
            bundleObj = bundleObj.transform.parent.gameObject;
        } 


        Renderer[] rs = bundleObj.GetComponentsInChildren<Renderer>();
        if(rs == null || rs.Length == 0)
        {
            Global.LogErrorMessage("There are no Renderers in/below " + gameObject.name, gameObject);
            return;
        }

        List<Material> materials = new List<Material>();

        // extract materials
        foreach (Renderer r in rs)
        {
            foreach (Material mat in r.sharedMaterials)
            {
                // Renderers that share a material produce a single preview.
                if (!materials.Contains(mat))
                {
                    materials.Add(mat);
                }
            }
        }

        if (materials.Count == 0)
        {
            return;
        }

        // find main camera
        GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
        if (cameras == null || cameras.Length == 0)
        {
            Global.LogErrorMessage("No MainCamera found", null);
            return;
        }

        // An ambiguous camera setup stops the method instead of picking one of the cameras.
        if (cameras.Length > 1)
        {
            Global.LogErrorMessage("More than one MainCamera found!", null);
            return;
        }

        Camera mainCamera = cameras[0].GetComponent<Camera>();
        if (mainCamera == null)
        {
            Global.LogErrorMessage("GameObject tagged as MainCamera has no camera", cameras[0]);
            return;
        }

        if (mainCamera.enabled == false)
        {
            Global.LogErrorMessage("MainCamera is disabled", cameras[0]);
            return;
        }

        m_debugQuads = new GameObject[materials.Count];

        for (var i = 0; i < materials.Count; i++)
        {
            m_debugQuads[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_debugQuads[i].transform.parent = cameras[0].transform;
            m_debugQuads[i].transform.localPosition = Vector3.zero;

            Vector3 pos = m_debugQuads[i].transform.localPosition;

            // distance in front of camera
            pos.z += 4f + i*0.5f;

            m_debugQuads[i].transform.localPosition = pos;
            m_debugQuads[i].renderer.material = materials[i];
        }        
    }

    #endregion METHODS
}
