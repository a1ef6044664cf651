/*
 * Draws a coloured ribbon as a chain of decal strips on the scene's DecalMesh named "RacingLines
 * (DecalMesh)", which Start looks up. Edge points come either through AddSplinePoint into two pose
 * buffers sampled by UpdateAtTime, or straight into UpdateLastSegment. When the active strip
 * fills, a new one starts from the last vertex pair of the old one so the ribbon stays joined.
 * Every method that draws does nothing until a matching mesh has been found.
 */
using UnityEngine;
using AmbientAudio;
using Geometry;

public class RacingLine : MonoBehaviour
{
    // public variables
    public Color LineColor = new Color( 1f, 0f, 0f, 0.5f );
    public Material Material;
    public float LineWidth = 0.1f;

    // private variables

    DecalMesh mDecalMesh = null;

    /// <summary>
    /// Strips in creation order; only the last one is extended.
    /// </summary>
    System.Collections.Generic.List<DecalStripeBuilder> mDecalStrips = new System.Collections.Generic.List<DecalStripeBuilder>();
    DoubleBufferedPose mRacingLinePath = new DoubleBufferedPose( true );
    DoubleBufferedPose mRacingLinePathRight = new DoubleBufferedPose( true );


    public void AddSegment( bool replaceWithMirrorImage = false, bool isCommitted = false )
    {
        if( mDecalMesh == null )
            return;

        int stripMaxSections = 50;
        int stripMaxStacks = 50;
        float stripDurationSeconds = 0.5f;
        float stripMaxDistance = 10f;
        float stripMinDistance = 2f;
        float stripOffsetNormal = 1f;
        bool isAnimating = false;
        bool isSharedMaterial = true;
        bool writeTangentsIntoUVs = false;


        DecalStripeBuilder strip = new DecalStripeBuilder(stripMaxSections, stripMaxStacks, LineWidth, stripDurationSeconds,
                          stripMaxDistance, stripMinDistance, stripOffsetNormal, isCommitted, isAnimating,
                          isSharedMaterial, writeTangentsIntoUVs,false,false);

        // Persistent strips are left on the shared mesh when this component is destroyed.
        strip.Persistent = replaceWithMirrorImage;
        mDecalStrips.Add( strip );
        mDecalMesh.AddDecal( strip );
    }

    public void OnDestroy()
    {
        foreach( DecalStripeBuilder strip in mDecalStrips )
        {
            // Only non-persistent strips are taken off the mesh; persistent ones outlive this
            // component.
            if( !strip.Persistent )
                if( mDecalMesh != null )
                {
                    mDecalMesh.RemoveDecal( strip );
                }
        }
        mDecalStrips.Clear();

        mDecalMesh = null;
    }

    public void UpdateAtTime( float dt )
    {
        Vector3 left, right;

        Vector3Data leftline = mRacingLinePath.SampleVector( dt );
        left = leftline.ToVector3();


        // Both edges are sampled at the same dt so the left and right vertices stay paired.
        right = mRacingLinePathRight.SampleVector( dt ).ToVector3();

        UpdateLastSegment( left, right );
    }

    public void Start()
    {
        if( mDecalMesh == null )
        {
            DecalMesh[] foundDecals = Object.FindObjectsOfType( typeof( DecalMesh ) ) as DecalMesh[];

            if( foundDecals != null )
                foreach( DecalMesh decal in foundDecals )
                {
                    // Matches on the exact object name, and the first match wins.
                    if( decal.gameObject.name.Equals( "RacingLines (DecalMesh)" ) == true )
                    {
                        mDecalMesh = decal;
                        break;
                    }
                }

            if( mDecalMesh != null )
                mDecalMesh.GetComponent<Renderer>().material = Material;
        }
    }

    /*	Use points from custom function to draw line */
    public void AddSplinePoint( Vector3Data left, Vector3Data right )
    {
        // A default rotation is pushed because only positions are read back, through SampleVector.
        RotationData startFrame = default( RotationData );

        mRacingLinePath.Push( left, startFrame );
        mRacingLinePathRight.Push( right, startFrame );
    }

    /*	Use points given from another class to draw line */
    public void UpdateLastSegment( Vector3 left, Vector3 right )
    {
        if( mDecalMesh == null )
            return;

        if( mDecalStrips.Count == 0 )
        {
            AddSegment( false );
        }
        else if( mDecalStrips[mDecalStrips.Count - 1].IsFull() )
        {
            // The new strip inherits the full strip's Persistent flag and is created committed.
            AddSegment( mDecalStrips[mDecalStrips.Count - 1].Persistent, true );

            DecalStripeBuilder previousStrip = mDecalStrips[mDecalStrips.Count - 2];
            DecalStripeBuilder currentStrip = mDecalStrips[mDecalStrips.Count - 1];
            // The previous strip's last two vertices are its final left and right pair; copying
            // them makes the new strip start where the old one ended, with no gap.
            currentStrip.CopyVertex( previousStrip, previousStrip.VertexCount - 2 );
            currentStrip.CopyVertex( previousStrip, previousStrip.VertexCount - 1 );
        }
        DecalStripeBuilder activeStrip = mDecalStrips[mDecalStrips.Count - 1];

        activeStrip.Update( left, right );

        UnityEngine.Color32 colorHere = LineColor;

        // Only the newest pair is coloured, so changing LineColor affects later points and leaves
        // earlier ones unchanged.
        activeStrip.SetVertexColor( activeStrip.VertexCount - 2, colorHere );
        activeStrip.SetVertexColor( activeStrip.VertexCount - 1, colorHere );

    }
}
