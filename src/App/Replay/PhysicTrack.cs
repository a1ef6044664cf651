/*
 * Builds the collision data for a track and turns it into physics objects in a PhysicsWorld, and
 * separately loads or rebuilds the track's curve segments. PhysicTrack first tries to deserialize
 * cached octree shape data from an asset bundle file; if that fails, it can build the shapes from
 * scene meshes and, in the editor only, write them back to the cache. Both paths end in
 * CreateObjects, which fills physicObjects keyed by collision group. PhysicTrackCurves follows the
 * same load-then-rebuild pattern for PathSegment lists, reading spline controllers from the scene
 * when no cached file is found.
 */
using UnityEngine;
using System;

using System.IO;
using ProtoBuf;

using System.Collections.Generic;

using App.Globals;
using AssetStreaming;
using AmbientAudio;
using Circuits;
using ClientFeatures;
using LightmapTransfer;

namespace App.Replay
{
	/// <summary>
	/// Holds the collision objects for one track, grouped by key, and owns the route from cached or
	/// scene data into the physics world. Call LoadOrCreate once per instance, then RefreshObjects
	/// or SetObjectsActive as needed.
	/// </summary>
	public class PhysicTrack
	{
		#region fields
        /// <summary>
        /// Name of the cache file, read from the asset bundle folder "Physic/&lt;path&gt;/" and
        /// written under "Assets/Physic/&lt;path&gt;/" by Save.
        /// </summary>
        private const string FileName = "PhysicTrack.bytes";

        /// <summary>
        /// Scene object name and dictionary key for obstacle collision; CreateObjects gives objects
        /// under this key obstacleSettings and a collision mask of 15.
        /// </summary>
        public const string ObstacleCollisionKey = "obstacleColl";
        /// <summary>
        /// Scene object name and dictionary key for track collision; CreateObjects gives objects
        /// under this key trackSettings.
        /// </summary>
        public const string TrackCollisionKey = "trackColl";
        /// <summary>
        /// Only used to find a scene object in the constructor, whose GameObject goes into
        /// Setup.ThirdObjects; Create does not read ThirdObjects.
        /// </summary>
        private const string TrackCollisionLowKey = "trackColl_low";
        public PrefabGroupHolder Setup;

        /// <summary>
        /// Keyed by collision group name; filled only by CreateObjects. Keys are added with
        /// Dictionary.Add, so building objects twice on one instance throws on the repeated key.
        /// </summary>
        public Dictionary<string, List<PhysicsObject>> physicObjects = new Dictionary<string, List<PhysicsObject>>();
        private PhysicsWorld physicWorld;

        /// <summary>
        /// Surface settings assigned to obstacle objects; the values are passed to SurfaceData as
        /// they stand.
        /// </summary>
        protected SurfaceData obstacleSettings = new SurfaceData( 1, 0.85f );
        protected SurfaceData trackSettings = new SurfaceData( 0, 0.85f );

        //--------------------------------------
        private string path;

		#endregion
		#region methods

		//--------------------
        public PhysicTrack( PhysicsWorld physic, string path )
		{
            // The world is kept for creating objects and shapes, and for re-adding objects in
            // RefreshObjects.
            this.physicWorld = physic;
            // Subfolder used in both the asset load path and the editor save path.
            this.path = path;

            Global.LogCategoryMessage( LogCat.PHYSICS, "PhysicTrack: find TrackSetup" );

            // A GameObject named "Track" must exist and be active, because GameObject.Find skips
            // inactive objects and a null result throws on the next line.
            GameObject track = GameObject.Find( "Track" );
            Setup = track.GetComponent<PrefabGroupHolder>();

            // Only when the track has no PrefabGroupHolder yet are the collision groups filled
            // from scene objects found by name; an existing holder is used as already set up.
            if ( Setup == null )
            {
                Global.LogCategory( LogCat.PHYSICS, "PhysicTrack: create TrackSetup" );

                Setup = track.AddComponent<PrefabGroupHolder>();

                GameObject trackColOb = GameObject.Find( TrackCollisionKey );
                if ( trackColOb != null )
                {
					Setup.SecondObjects.Add( trackColOb );
                }

                GameObject trackColOb_low = GameObject.Find( TrackCollisionLowKey );
                if ( trackColOb_low != null )
                {
                    Setup.ThirdObjects.Add( trackColOb_low );
                }

                GameObject obstacleColOb = GameObject.Find( ObstacleCollisionKey );
                if ( obstacleColOb != null )
                {
                    Setup.FirstObjects.Add( obstacleColOb );
                }
            }
        }
        /// <summary>
        /// Adds every object of every group to the physics world again, for example after the world
        /// has been cleared. Objects are not recreated, so their surfaces and masks stay as
        /// CreateObjects set them.
        /// </summary>
        public void RefreshObjects()
        {
            foreach ( KeyValuePair<string, List<PhysicsObject>> iter_objs in physicObjects )
            {
                foreach ( PhysicsObject obj in iter_objs.Value )
                {
                    physicWorld.AddObject( obj );
                }
            }
        }

		//--------------------
		public bool LoadOrCreate( bool create_if_not_found )
        {
            // The cached file is always tried first; a successful Load has already created the
            // objects.
            bool success = Load();
            if ( !success )
            {
                // When creation is requested, the method returns true after Create runs, whether
                // or not Create got as far as building objects; without the flag, a failed load
                // returns false.
                if ( create_if_not_found )
                {
                    // Outside the editor a missing or broken cache is logged as an error, because
                    // Create can build objects there but cannot save a new cache.
                    if ( !Application.isEditor )
                    {
						Global.LogErrorMessage( "physic deserialization failed!" );
                    }

					Create();

                    return true;
                }
            }

            return success;
        }

        public void SetObjectsActive( string name, bool active )
        {
            // An unknown group name is logged and ignored, so callers may pass either collision
            // key even if that group was never built.
            if ( !physicObjects.ContainsKey( name ) )
            {
                Global.LogErrorMessage( "PhysicTrack.SetObjectsActive: PhysicObject not found: " + name );
                return;
            }

            for ( int i = 0; i < physicObjects[name].Count; i++ )
            {
                physicObjects[name][i].SetActive( active );
            }
        }

        // HIDE METHODS
        #region
        
        //--------------------
        private void CreateObjects( Dictionary<string, List<PhysicShapeData>> shapes )
        {
            // A null or empty shape dictionary leaves physicObjects unchanged and only logs the
            // failure.
            if ( shapes != null && shapes.Count > 0 )
            {
                foreach ( KeyValuePair<string, List<PhysicShapeData>> iter in shapes )
                {
                    List<PhysicsObject> obs_list = new List<PhysicsObject>();

                    foreach ( PhysicShapeData shape in iter.Value )
                    {
                        // Each stored shape is wrapped in a new MeshOctreeShape, so every
                        // PhysicShapeData becomes its own physics object.
                        CollisionShape collisionShape = new MeshOctreeShape { Mesh = shape };

                        PhysicsObject obj = physicWorld.CreateObject( collisionShape , true, false );
                        // Keys other than the track and obstacle keys get objects with no surface
                        // assigned and the default mask.
                        if ( iter.Key == TrackCollisionKey )
                        {
                            obj.AssignSurface( trackSettings );
                        }
                        else if ( iter.Key == ObstacleCollisionKey )
                        {
                            obj.AssignSurface( obstacleSettings );
                            obj.collisionMask = 15;
                        }
                        obs_list.Add( obj );
                    }
                    physicObjects.Add( iter.Key, obs_list );
                }
            }
            else
            {
                Global.LogCategory( LogCat.PHYSICS, "physic creation failed." );
            }
        }

        //--------------------
        private PhysicShapeData CreateShape( List<MeshFilter> meshfilter_list )
        {
            // The first mesh starts the octree and the rest are merged into it, so all meshes in
            // the list end up in one shape; the list must not be empty, which Create ensures
            // before calling.
            MeshOctreeShape shape = physicWorld.shapeFactory.CreateMeshOctree( meshfilter_list[0].sharedMesh, meshfilter_list[0].transform ) as MeshOctreeShape;
            if ( shape != null )
            {
                for ( int i = 1; i < meshfilter_list.Count; i++ )
                {
                    shape.AddMesh( meshfilter_list[i].sharedMesh, meshfilter_list[i].transform );
                }
                // The grid box size is set before Build so the octree is built with it.
                shape.GridBoxSize = 4.0f;
                shape.Build();

                // Returns the built mesh data as PhysicShapeData, or null if it is another type.
                return shape.Mesh as PhysicShapeData;
            }

            return null;
        }

        //--------------------
        private PhysicShapeData CreateShape( MeshFilter meshfilter )
        {
            // Same as the list overload but for one mesh: a grid box size of 4 and a Build before
            // returning the mesh data.
            MeshOctreeShape shape = physicWorld.shapeFactory.CreateMeshOctree( meshfilter.sharedMesh, meshfilter.transform ) as MeshOctreeShape;
            if ( shape != null )
            {
                shape.GridBoxSize = 4.0f;
                shape.Build();

                return shape.Mesh as PhysicShapeData;
            }

            return null;
        }

        //--------------------
        private void Create()
        {
            // Start of the timing for shape building, reported as "Create" at the end.
            double start = Global.ElapsedTime;

            Dictionary<string, List<PhysicShapeData>> shape_dic = new Dictionary<string, List<PhysicShapeData>>();

            //-------------------------------------
            // TrackCollision
            if ( Setup.SecondObjects.Count <= 0 )
            {
                Global.LogErrorMessage( "TrackSetup.TrackCollision is empty!" );
                return;
            }

            List<MeshFilter> meshfilters = new List<MeshFilter>();
            foreach ( GameObject track in Setup.SecondObjects )
            {
                MeshFilter mesh_filter_track = track.GetComponent<MeshFilter>();
                if ( mesh_filter_track != null )
                    meshfilters.Add( mesh_filter_track );
                // GetComponentsInChildren also returns the object's own MeshFilter, so it is
                // skipped here to avoid adding it twice. For a track object with one MeshFilter
                // and two child MeshFilters, the list gets three entries, not four.
                foreach ( MeshFilter child in track.GetComponentsInChildren<MeshFilter>() )
                    if ( child != mesh_filter_track ) meshfilters.Add( child );
            }

            if ( meshfilters.Count <= 0 )
            {
                Global.LogErrorMessage( "Mesh not found!" );
                return;
            }

            foreach ( MeshFilter mf in meshfilters )
            {
                Global.LogCategory( LogCat.PHYSICS, mf.name );
            }

            // All track meshes are merged into a single shape, so the track key holds a list with
            // one entry.
            PhysicShapeData shape = CreateShape( meshfilters );
            if ( shape == null )
            {
                Global.LogErrorMessage( "shape not found!" );
                return;
            }

            if ( !shape_dic.ContainsKey( TrackCollisionKey ) )
            {
                shape_dic.Add( TrackCollisionKey, new List<PhysicShapeData>() );
            }
            shape_dic[TrackCollisionKey].Add( shape );

            //-------------------------------------
            // ObstacleCollision
            if ( Setup.FirstObjects.Count <= 0 )
            {
                Global.LogErrorMessage( "TrackSetup.ObstacleCollision is empty!" );
            }
            else
            {
                // The same list is reused for obstacles, so it is cleared first to keep track
                // meshes out of the obstacle shape.
                meshfilters.Clear();
                foreach ( GameObject obstacle in Setup.FirstObjects )
                {
                    MeshFilter mf = obstacle.GetComponent<MeshFilter>();
                    if ( mf != null ) meshfilters.Add( mf );
                    foreach ( MeshFilter child in obstacle.GetComponentsInChildren<MeshFilter>() )
                        if ( child != mf ) meshfilters.Add( child );
                }

                // Returning here also drops the track shape already in shape_dic, so no objects
                // are built at all.
                if ( meshfilters.Count <= 0 )
                {
                    Global.LogErrorMessage( "Mesh not found!" );
                    return;
                }

                foreach ( MeshFilter mf in meshfilters )
                {
                    Global.LogCategory( LogCat.PHYSICS, mf.name );
                }

                PhysicShapeData obstacleShape = CreateShape( meshfilters );
                if ( obstacleShape == null )
                {
                    Global.LogErrorMessage( "shape not found!" );
                    return;
                }

                shape_dic.Add( ObstacleCollisionKey, new List<PhysicShapeData>() { obstacleShape } );
            }

            // Shape building ends here; the Save interval runs from here to end, and CreateObjects
            // after that is not included in either reported time.
            double serialize_start = Global.ElapsedTime;
            // Writing the cache file is done only in the editor, where the Assets folder can be
            // written.
            if ( Application.isEditor )
            {
                //Editor Save
                Save( shape_dic );
            }

            double end = Global.ElapsedTime;

            //-------------------------------------
            CreateObjects( shape_dic );

            Global.LogCategoryMessage( LogCat.PHYSICS, "Create Times: " );
            Global.LogCategoryMessage( LogCat.PHYSICS, "Create = " + (serialize_start - start) );
            if ( Application.isEditor )
                Global.LogCategoryMessage( LogCat.PHYSICS, "Save = " + (end - serialize_start) );
        }

        //--------------------
        private bool Load()
        {
            double start = Global.ElapsedTime;
            bool success = false;
            // The bundle asset is read as a TextAsset whose bytes hold the protobuf data written
            // by Save.
            TextAsset asset = AssetBundleManager.LoadTrackedAsset( null, "Physic/" + path + "/" + FileName ) as TextAsset;
            double getasset_start = Global.ElapsedTime;
            if ( asset != null )
            {
                Dictionary<string, List<PhysicShapeData>> shape_dic = null;
                // deserialization
                using ( MemoryStream stream = new MemoryStream( asset.bytes ) )
                {
                    try
                    {
                        // A deserialization error is logged and leaves shape_dic null, which is
                        // then treated as a failed load.
                        shape_dic = Serializer.Deserialize< Dictionary<string, List<PhysicShapeData>> >( stream );
                    }
                    catch ( Exception e )
                    {
						Global.LogErrorMessage( e.Message );
                    }

                    stream.Close();
                }

                // An empty dictionary counts as a failure too, so LoadOrCreate may then rebuild
                // from the scene.
                if ( shape_dic != null && shape_dic.Count > 0 )
                {
                    // Taken after deserialization, so "Deserialize" covers the protobuf read and
                    // "CreateObject" covers CreateObjects alone.
                    double deserialize_start = Global.ElapsedTime;

                    success = true;
                    Global.LogCategory( LogCat.PHYSICS, "physic loading done: " + shape_dic.Count );
                    //-------------------------
    
                    CreateObjects( shape_dic );
    
                    double create_start = Global.ElapsedTime;
    
                    //-------------------------
                    Global.LogCategoryMessage( LogCat.PHYSICS, "Load Times: " );
                    Global.LogCategoryMessage( LogCat.PHYSICS, "GetAsset = " + (getasset_start - start) );
                    Global.LogCategoryMessage( LogCat.PHYSICS, "Deserialize = " + (deserialize_start - getasset_start) );
                    Global.LogCategoryMessage( LogCat.PHYSICS, "CreateObject = " + (create_start - deserialize_start) );
                }
                else
                {
                    Global.LogCategory( LogCat.PHYSICS, "physic loading failed." );
                }
                // The asset is unloaded on both the success and failure paths once its bytes have
                // been used.
                Resources.UnloadAsset( asset );
            }
            else
            {
                Global.LogCategory( LogCat.PHYSICS, "physic asset not found." );
            }

            return success;
        }

        //--------------------
        private void Save( Dictionary<string, List<PhysicShapeData>> shapes )
        {
            Global.LogCategory( LogCat.PHYSICS, "serializing physic ..." );
            // The target folder is created first so the FileStream below can open the file.
            if ( !Directory.Exists( "Assets/Physic/" + path ) )
            {
                Directory.CreateDirectory( "Assets/Physic/" + path );
            }

            // FileMode.Create truncates any existing cache, so with an empty dictionary the file
            // is left empty because nothing is serialized.
            using ( FileStream stream = new FileStream( "Assets/Physic/" + path + "/" + FileName, FileMode.Create, FileAccess.Write, FileShare.None ) )
            {
                if ( shapes.Count > 0 )
                {
                    try
                    {
                        Serializer.Serialize( stream, shapes );
                        Global.LogCategory( LogCat.PHYSICS, "serialized " + shapes.Count );
                    }
                    catch ( Exception e )
                    {
						Global.LogErrorMessage( e.Message );
                    }
                }

                stream.Close();
            }
        }
        #endregion
        #endregion
    }

    //---------------------------------------------------
    public class PhysicTrackCurves
    {
        #region fields
        private const string FileName = "PhysicTrackCurves.bytes";
        private string path;

        /// <summary>
        /// Replaced as a whole by Load on deserialization, or appended to by CreateFromScene.
        /// </summary>
        public List<PathSegment> curves = new List<PathSegment>();
        #endregion
        #region methods
        //--------------------
        public PhysicTrackCurves( string path )
        {
            this.path = path;
        }
        public bool LoadOrCreate()
        {
            // A cached curve file is preferred; the scene is scanned only when it is missing or
            // cannot be read.
            bool success = Load();
            if ( !success )
            {
                // Only the editor rebuilds from the scene and saves what it found, even if that is
                // an empty list; outside the editor a failed load returns false.
                if ( Application.isEditor )
                {
                    success = CreateFromScene();
                    if ( Application.isEditor )
                    {
                        Save();
                    }
                }
                else
                {
                    Global.LogErrorMessage( "track curve deserialization failed!" );
                    return false;
                }
            }

            return success;
        }
        #endregion

        #region HIDE
        //--------------------
        private PathSegment LoadTrackCurve( int i )
        {
            // The curve object is looked up by name and index i, with "trackCurve_spline" as the
            // fallback name; a null result tells CreateFromScene to stop.
            GameObject o = SkierPhysicsManager.FindTrackObject( ("TrackCurve"), i );

            // spline
            if ( o == null )
            {
                o = SkierPhysicsManager.FindTrackObject( ("trackCurve_spline"), i );
                if ( o == null )
                {
                    return null;
                }
            }

            DSplineController controller = o.GetComponent<DSplineController>();
            if ( controller == null )
            {
                Global.LogErrorMessage( "could not find spline controller on track curve " + o.name );
                return null;
            }

            // Start is called by hand so the controller is set up before PathSegment reads it.
            controller.Start();
            PathSegment track_curve = new PathSegment( controller, 1.0f, false, true );

            // The scene object is destroyed once its curve is copied into the PathSegment;
            // Object.Destroy takes effect at the end of the frame.
            UnityEngine.Object.Destroy( o );

            return track_curve;
        }
        //--------------------
        private bool CreateFromScene()
        {
            // Indices are tried from curves.Count upward, so the first index with no object ends
            // the scan: if no object is found for index 2, higher indices are never tried.
            while ( true )
            {
                PathSegment track_curve = LoadTrackCurve( curves.Count );
                if ( track_curve == null )
                {
                    break;
                }
                Global.LogCategoryMessage( LogCat.PHYSICS, "track curve " + curves.Count + " length= " + track_curve.GetLength() );
                curves.Add( track_curve );
            }

            // Finding no curve at all is reported as a failure, leaving curves empty.
            if ( curves.Count == 0 )
            {
                Global.LogErrorMessage( "no TrackCurves found" );
                return false;
            }

            return true;
        }
        //--------------------
        private bool Load()
        {
            double start = Global.ElapsedTime;
            //--
            bool success = false;
            // This local path shadows the field and holds the full asset path, which the log below
            // also prints.
            string path = "Physic/" + this.path + "/" + FileName;
            TextAsset asset = AssetBundleManager.LoadTrackedAsset( null, path ) as TextAsset;
            double getasset_start = Global.ElapsedTime;
            if ( asset != null )
            {
                // deserialization
                using ( MemoryStream stream = new MemoryStream( asset.bytes ) )
                {
                    try
                    {
                        // On success the whole list is replaced with the deserialized one.
                        curves = Serializer.Deserialize< List<PathSegment> >( stream );
                    }
                    catch ( Exception e )
                    {
                        Global.LogErrorMessage( e.Message );
                    }

                    stream.Close();
                }

                if ( curves != null)
                {
                    double deserialize_start = Global.ElapsedTime;

                    success = true;
                    Global.LogCategory( LogCat.PHYSICS, "track curve loading done, path=" + path +", count=" + curves.Count );
                    //--
                    Global.LogCategoryMessage( LogCat.PHYSICS, "Load Times: " );
                    Global.LogCategoryMessage( LogCat.PHYSICS, "GetAsset = " + (getasset_start - start) );
                    Global.LogCategoryMessage( LogCat.PHYSICS, "Deserialize = " + (deserialize_start - getasset_start) );
                }
                else
                {
                    Global.LogCategory( LogCat.PHYSICS, "track curve loading failed." );
                }
                // The asset is unloaded after its bytes have been read, on both outcomes.
                Resources.UnloadAsset( asset );
            }
            else
            {
                Global.LogCategory( LogCat.PHYSICS, "track curve asset not found." );
            }

            return success;
        }
        //--------------------
        private void Save()
        {
            Global.LogCategory( LogCat.PHYSICS, "serializing track curve ..." );
            // FileMode.Create replaces any earlier curve file under "Assets/Physic/<path>/".
            using ( FileStream stream = new FileStream( "Assets/Physic/" + path + "/" + FileName, FileMode.Create, FileAccess.Write, FileShare.None ) )
            {
                if ( curves != null )
                {
                    try
                    {
                        Serializer.Serialize( stream, curves );
                        Global.LogCategory( LogCat.PHYSICS, "serialized track curve" );
                    }
                    catch ( Exception e )
                    {
                        Global.LogErrorMessage( e.Message );
                    }
                }

                stream.Close();
            }
        }
        #endregion
    }
}
