/*
 * Holds inspector-assigned references for a skier's base: its camera target, sound nodes for
 * skiing, crashing, flag hits, landing and wind, and the skier mount point.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Base Setup")]
public class SkierBaseSetup : MonoBehaviour
{
    #region FIELDS

    public Transform CamTarget;
    public Transform SoundBaseNode;
    public Transform SoundCrashing;
    public Transform SoundSki;
    public Transform SoundSkiDesktopSoft;
    public Transform SoundSkiDesktopHard;
    public Transform SoundFlagHit;
    public Transform SoundLanding;
    public Transform SoundWindDesktop;
    public Transform SkierMountPoint;

    #endregion FIELDS
}
