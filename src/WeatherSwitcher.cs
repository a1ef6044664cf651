/*
 * Applies a weather preset by finding the weather's position in the Weather list and using that
 * index in the parallel fog, skybox, material and lightmap-factor lists. It turns on global fog,
 * sets the track camera's clear mode, and sets far clip planes when there is no skybox. It then
 * walks every transform under TrackGeo and, outside low quality, gives each renderer the
 * per-weather normal-map material and lightmap factor. Last, it switches the world material's
 * shader in low quality and applies the same factor to it.
 */
using System.Collections.Generic;
using Magic.Game.Common.User;
using UnityEngine;
using AmbientAudio;
using App.Globals;
using ClientFeatures;

[AddComponentMenu("Track-Settings/Weather Switcher")]
public class WeatherSwitcher : WeatherAwareBehaviour
{
    public GameObject TrackCamera;
    public GameObject TrackGeo;
    public MeshRenderer TargetSkybox;
    public Material WorldMaterial;
    /// <summary>
    /// Index i here selects entry i of FogColor, FogDensity, Skybox, TrackMaterialNormalMap and
    /// LightmapContrastFactor, so those lists need at least as many entries as this one.
    /// </summary>
    public List<Weather> Weather;
    public List<float> FogDensity;
    public List<Color> FogColor;
    public List<Material> TrackMaterial;
    public List<Material> TrackMaterialNormalMap;
    public List<Material> Skybox;
    public List<Texture2D> LightmapTextures;
    public List<float> LightmapContrastFactor;
    public Camera[] ViewDistanceCams;

    public override void ApplyWeatherAndQuality(Weather weather, RaceTrackController.GameQuality? quality, bool _lowQuality = false)
    {
        base.ApplyWeatherAndQuality(weather, quality, _lowQuality);

        int weatherIndex = -1;

        // Linear search where the first match wins if a weather appears twice. When nothing
        // matches, the index stays -1, an error is logged, and fog, camera and materials are left
        // unchanged.
        for (int i = 0; i < Weather.Count; i++)
        {
            if (Weather[i] == weather)
            {
                weatherIndex = i;
                break;
            }
        }

        if (weatherIndex<0)
        {
            Global.LogErrorMessage("WeatherSwitcher: weather not found: " + weather, null);
            return;
        }

        RenderSettings.fog = true;

        RenderSettings.fogColor    = FogColor[weatherIndex];
        RenderSettings.fogDensity  = FogDensity[weatherIndex];


        var cam                = TrackCamera.GetComponent<Camera>();
        bool weatherHasSkybox  = Skybox[weatherIndex] != null;

        cam.backgroundColor    = FogColor[weatherIndex];

        // With a skybox only depth is cleared, so the skybox shows behind the track. Without one
        // the camera clears to the fog color, and each ViewDistanceCams far plane is set to the
        // fog end distance: fogEndDistance 300 gives farClipPlane 300.
        if (weatherHasSkybox)
        {
            cam.clearFlags = CameraClearFlags.Depth;
        }
        else
        {
            cam.clearFlags       = CameraClearFlags.SolidColor;
            float viewDistance   = RenderSettings.fogEndDistance;

            foreach (var viewCam in ViewDistanceCams)
            {
                viewCam.farClipPlane = viewDistance;
            }
        }


        // This method only ever disables the skybox renderer and never sets enabled back to true.
        // The material is assigned even when the list entry is null.
        if (TargetSkybox)
        {
            if (!weatherHasSkybox)
                TargetSkybox.enabled = false;

            TargetSkybox.material = Skybox[weatherIndex];
        }

        {
            // Explicit-stack depth-first walk over TrackGeo and all its descendants, TrackGeo
            // included. When TrackGeo is missing, Global.Fail is called and the stack stays empty,
            // so no transforms are visited.
            var stackOfChildren = new System.Collections.Generic.Stack<Transform>();
            if (!TrackGeo)
            {
                Global.Fail("WeatherSwitcher: TrackGeo not set");
            }
            else
            {
                stackOfChildren.Push(TrackGeo.transform);
            }

            while (stackOfChildren.Count > 0)
            {
                Transform t = stackOfChildren.Pop();
                for (int i = 0; i < t.childCount; i++)
                {
                    stackOfChildren.Push(t.GetChild(i));
                }
                var go = t.gameObject;
                if (go == null) continue;
                // sharedMaterial replaces the renderer's material asset itself, so every renderer
                // under TrackGeo ends up on the same material. The lightmap factor is then
                // rewritten on it once per renderer.
                if (go.renderer && !_lowQuality)
                {
                    // Normalmap for all geometry in Weather's track-folder
                    go.renderer.sharedMaterial = TrackMaterialNormalMap[weatherIndex];

					this.SetLightmapFactor (weatherIndex, go.renderer.sharedMaterial);
                }
            }
            
            // In low quality only the shader is swapped; the lightmap factor is applied to the
            // world material in both modes.
            if (WorldMaterial != null)
            {
                // 'Real' Geometry for World
				if (_lowQuality)
                {
                    Shader sh = Shader.Find("Mobile/Diffuse");
                    if (sh != null)
                    {
                        WorldMaterial.shader = sh;
                    }
                    else
                    {
                        Global.LogErrorMessage("Mobile/Diffuse shader not found - can't switch to low material", null);
                    }
                }

				this.SetLightmapFactor(weatherIndex, WorldMaterial);

            }
            else
            {
                Global.LogErrorMessage("World Material missing in WeatherSwitcher", gameObject);
            }
        }
    }

    private void SetLightmap(int _index)
    {
        if (this.LightmapTextures.Count <= 0 || LightmapSettings.lightmaps.Length <= 0)
            return;

        if (LightmapSettings.lightmaps.Length > 1)
        {
            Global.LogWarning("The Lightmaparray of this scene is bigger than 1.", null);
        }

        LightmapData[] lightData = LightmapSettings.lightmaps;
        LightmapData lmd = lightData[0];

        lmd.lightmapFar = LightmapTextures[_index];


        lightData[0] = lmd;

        LightmapSettings.lightmaps = lightData;



        List<Texture2D> allUnneededLightmaps = new List<Texture2D>();

        for (int i = 0; i < LightmapTextures.Count; i++)
        {
            Texture2D buffer = LightmapTextures[i];
            if (buffer != lmd.lightmapFar)
            {
                LightmapTextures[i] = null;

                if (!allUnneededLightmaps.Contains(buffer))
                {
                    allUnneededLightmaps.Add(buffer);
                }
            }
            
        }

        for (int i = 0; i < allUnneededLightmaps.Count; i++)
        {
            Texture2D tex = allUnneededLightmaps[i];

            allUnneededLightmaps[i] = null;
            Resources.UnloadAsset(tex);
        }
        
    }

	/// <summary>
	/// Writes the factor only when the material's shader declares _LightmapFactor. An index past
	/// the end of LightmapContrastFactor throws ArgumentOutOfRangeException.
	/// </summary>
	private void SetLightmapFactor(int _index , Material _Mat)
	{
		if (_Mat.HasProperty ("_LightmapFactor"))
		{
			_Mat.SetFloat("_LightmapFactor" , this.LightmapContrastFactor[_index]);
		}
	}
}
