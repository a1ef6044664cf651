/*
 * Holds inspector-assigned references for a skier: rig, animation and mesh roots, feet, camera
 * target root, shadow blob material and switcher, snow particle emitters, and renderers to hide in
 * first-person mode.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Setup")]
public class SkierSetup : MonoBehaviour
{
    #region FIELDS

    public Transform CamTargetRoot;
    public Transform LeftFoot;
    public Transform MeshesRoot ;

    public Renderer[] RenderersToDisableForFirstPersonMode;

    public Transform RightFoot;
    public Material ShadowBlobMaterial;

    public GameObject ShadowBlobMaterialSwitcher;

    public Transform SkierAnimationRoot;
    public Transform SkierRig;
    public ParticleEmitter[] SkierSnowParticles;
    public ParticleEmitter[] SkierLargeSnowParticles;

    #endregion FIELDS
}
