/*
 * Each frame, samples a feature map texture at the skier's viewport position in a dedicated camera
 * and turns that color into an intensity, which then tints the skier's materials and snow
 * particles. Start finds the camera and texture component by object name and chooses the transform
 * to track. It also caches the particle animators with their initial color arrays and records the
 * initial specular value. Update does nothing while the camera or texture is missing. Otherwise it
 * blends the sample toward a blend color, derives Intensity and IntensityRgb, writes them to each
 * active material of the MaterialSwitcher components, and recolors the particles, resetting alpha
 * from the cached arrays.
 */
using UnityEngine;
using App.Globals;

/// <summary>
/// Modulates specular highlights and emissive intensity of skier based on intensity of FeatureMap,
/// as well as the snow particles
/// </summary>
public class FeatureMapModulator : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
        // Full intensity and white are the defaults, so readers see full brightness before the
        // first successful sample.
        Intensity = 1;
        IntensityRgb = Color.white;

        // If the object is found, both fields are overwritten from its components, possibly with
        // null; if it is not found, any values set in the inspector are kept.
        GameObject featuremapcamera = GameObject.Find("CameraFeatureMap");
        if (featuremapcamera)
        {
            FeatureCam = featuremapcamera.GetComponent<Camera>();
            FeatureMap = featuremapcamera.GetComponent<FeatureMapTexture>();
        }

        // Samples at the camera target root when there is one, otherwise at this object's own
        // transform.
        mTargetForFeatureMap = (SkierSetupScript != null && SkierSetupScript.CamTargetRoot != null) ? SkierSetupScript.CamTargetRoot : transform;

        mSkierParitlces = new System.Collections.Generic.List<ParticleAnimator>();
        mSkierLargeParitlces = new System.Collections.Generic.List<ParticleAnimator>();
        if (SkierSetupScript != null)
        {
            if (SkierSetupScript.SkierSnowParticles.Length > 0)
            {
                foreach (ParticleEmitter particle in SkierSetupScript.SkierSnowParticles)
                {
                    ParticleAnimator animator = particle.gameObject.GetComponent<ParticleAnimator>();

                    Global.Assert(animator != null);

                    if (animator != null)
                    {
                        // Only the last animator's array is kept, replacing the 5-element default;
                        // Update reads alpha from it by slot index for every animator, so it must
                        // be at least as long as each animator's colorAnimation.
                        m_snowParticlesInitialColors = animator.colorAnimation;
                        mSkierParitlces.Add(animator);
                    }
                }
            }

            if (SkierSetupScript.SkierLargeSnowParticles.Length > 0)
            {
                foreach (ParticleEmitter particle in SkierSetupScript.SkierLargeSnowParticles)
                {
                    ParticleAnimator animator = particle.gameObject.GetComponent<ParticleAnimator>();

                    Global.Assert(animator != null);

                    if (animator != null)
                    {
                        m_largeSnowParticlesInitialColors = animator.colorAnimation;
                        mSkierLargeParitlces.Add(animator);

                        //reduce overall alpha of larger snow particles by 75% so that they aren't oversaturated
                        Color[] colors = animator.colorAnimation;
                        for (int i = 0; i < colors.Length; ++i)
                        {
                            // Scales each key's alpha from the cached array, for example 0.8
                            // becomes 0.6; the array is then assigned back through the property.
                            colors[i].a = m_largeSnowParticlesInitialColors[i].a * 0.75f;
                        }

                        animator.colorAnimation = colors;
                    }
                }
            }
        }

        mMaterialSwitchers = GetComponents<MaterialSwitcher>();
        if (mMaterialSwitchers != null)
        {
            foreach (MaterialSwitcher materialSwitcher in mMaterialSwitchers)
            {
                Material material = materialSwitcher.GetActiveMaterial();

                if (material.HasProperty("_Specular"))
                {
                    // A single float is stored, so with several switchers the last one that has
                    // _Specular wins, and Update scales every switcher's _Specular by it.
                    mMaterialInitalSpecular = material.GetFloat("_Specular");
                }
            }
        }
    }

    /// <summary>
    /// Intensity in [0,1] of visual properties
    /// </summary>
    public float Intensity
    {
        get { return mIntensityAlpha; }
        private set { mIntensityAlpha = value; }
    }

    /// <summary>
    /// Intensity with rgb
    /// </summary>
    public Color IntensityRgb
    {
        get { return mIntensityRgb; }
        private set { mIntensityRgb = value; }
    }

    // Update is called once per frame
    public void Update()
    {
        // While any of these is missing, Intensity and IntensityRgb keep their last values.
        if (FeatureCam == null || FeatureMap == null || FeatureMap.FeatureMap == null)
        {
            return;
        }

        FeatureCam.aspect = 1.0f;

        Texture2D featureMapTexture = FeatureMap.FeatureMap;

        //ideally, we want the transform of the _interpolated_ skier when considering feature map positions...
        //but we don't easily have access to these, so we use the camera target instead.
        Vector3 skierViewPortPosition = FeatureCam.WorldToViewportPoint(mTargetForFeatureMap.position);
        // Viewport x and y map directly to texture UV, and bilinear filtering smooths the sample
        // between texels; positions outside the view fall outside 0..1 and follow the texture's
        // wrap mode.
        Color featureMapColor = featureMapTexture.GetPixelBilinear(skierViewPortPosition.x, skierViewPortPosition.y);

        // A BlendFactor of 0 keeps the sample, 1 replaces it with BlendColor, and 0.25 moves it a
        // quarter of the way.
        featureMapColor = Color.Lerp(featureMapColor, FeatureMap.BlendColor, FeatureMap.BlendFactor);

        // Alpha8 textures carry data only in alpha, so alpha becomes a grey intensity; any other
        // format keeps its RGB, and Intensity is that color's grayscale value.
        if (featureMapTexture.format == TextureFormat.Alpha8)
        {
            Intensity = featureMapColor.a;
            IntensityRgb = new Color(Intensity, Intensity, Intensity);
        }
        else
        {
            IntensityRgb = featureMapColor;
            Intensity = IntensityRgb.grayscale;
        }

        if (mMaterialSwitchers != null)
        {
            foreach (MaterialSwitcher materialSwitcher in mMaterialSwitchers)
            {
                Material material = materialSwitcher.GetActiveMaterial();

                if (material.HasProperty("_Intensity"))
                {
                    material.SetFloat("_Intensity", Intensity);
                }

                if (material.HasProperty("_Specular"))
                {
                    // Scaling from the stored initial value avoids compounding across frames: an
                    // intensity of 0.5 and an initial value of 2 give 1 every frame.
                    material.SetFloat("_Specular", Intensity * mMaterialInitalSpecular);
                }

                if (material.HasProperty("_DiffuseColor"))
                {
                    Color diffuseColor = material.GetColor("_DiffuseColor");

                    // Only RGB is replaced, so an alpha written elsewhere, such as by
                    // GhostAlphaBlender, survives.
                    diffuseColor = new Color(IntensityRgb.r, IntensityRgb.g, IntensityRgb.b, diffuseColor.a);
                    material.SetColor("_DiffuseColor", diffuseColor);
                }
            }
        }

        if (SkierSetupScript != null)
        {
            Color snowColor = IntensityRgb;
            // Lifts the snow slightly above the skier's tint, for example grey 0.5 gives 0.6;
            // bright samples can push channels past 1.
            snowColor.r += 0.1f;
            snowColor.g += 0.1f;
            snowColor.b += 0.1f;

            //tell the particle systems the current intensity
            foreach (ParticleAnimator skierParticles in mSkierParitlces)
            {
                Color[] colors = skierParticles.colorAnimation;

                for (int i = 0; i < colors.Length; ++i)
                {
                    colors[i].r = snowColor.r;
                    colors[i].g = snowColor.g;
                    colors[i].b = snowColor.b;
                    // Alpha is reset from the cached array each frame, so only RGB follows the
                    // feature map.
                    colors[i].a = m_snowParticlesInitialColors[i].a ;
                }

                skierParticles.colorAnimation = colors;
            }

            foreach (ParticleAnimator skierLargeParticles in mSkierLargeParitlces)
            {
                Color[] colors = skierLargeParticles.colorAnimation;

                for (int i = 0; i < colors.Length; ++i)
                {
                    colors[i].r = snowColor.r;
                    colors[i].g = snowColor.g;
                    colors[i].b = snowColor.b;
                    // Uses the same 75% factor as Start, so large particles keep their reduced
                    // alpha after recoloring.
                    colors[i].a = m_largeSnowParticlesInitialColors[i].a * 0.75f;
                }

                skierLargeParticles.colorAnimation = colors;
            }
        }
    }

    #region Members

    public Camera FeatureCam;

    public FeatureMapTexture FeatureMap;

    /// <summary>
    /// When null, no particles are collected or recolored, and sampling falls back to this object's
    /// transform.
    /// </summary>
    public SkierSetup SkierSetupScript;

    /// <summary>
    /// Intensity [0,1]
    /// </summary>
    float mIntensityAlpha = 0;

    /// <summary>
    /// Original specular intensity of the material
    /// </summary>
    float mMaterialInitalSpecular = 0f;

    /// <summary>
    /// Original color array of the snow particles
    /// </summary>
    Color[] m_snowParticlesInitialColors = new Color[5];
    /// <summary>
    /// Holds the unscaled initial colors of the large particles; Update derives their alpha from
    /// this array.
    /// </summary>
    Color[] m_largeSnowParticlesInitialColors = new Color[5];

    /// <summary>
    /// Intensity [0 , 1] for both the rgb and alpha channel
    /// </summary>
    Color mIntensityRgb;

    /// <summary>
    /// Filled in Start from the MaterialSwitcher components on this same GameObject.
    /// </summary>
    MaterialSwitcher[] mMaterialSwitchers;

    System.Collections.Generic.List<ParticleAnimator> mSkierParitlces;
    System.Collections.Generic.List<ParticleAnimator> mSkierLargeParitlces;

    Transform mTargetForFeatureMap;

    #endregion    
}
