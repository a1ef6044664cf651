/*
 * Manages one skier in a race: it builds the scene objects from prefabs it finds by name, switches
 * between a racing state driven by rigidbodies and a hidden ghost state, and runs the per-tick
 * driver and animator updates. SpawnBaseModel must run first. It clones the "_Base" prefab, caches
 * its mount point, camera target and sound node, and then calls SpawnModel. SpawnModel clones the
 * body prefab under the mount point, creates the SkierAnimator and applies shadow, dress, racing
 * line, LOD and equipment settings. It ends by raising needsSetup, which the next UpdateMovement
 * consumes. Most other methods dereference Setup, ModelInstance, RigTransform or Movement without
 * checks, so they rely on that setup having succeeded.
 */
using System.Collections.Generic;

using UnityEngine;

using App.Globals;
using App.Controls;
using LightmapTransfer;
using Geometry;
using Circuits;
using AmbientAudio;
using Magic.Game.Common.User;

namespace App.Replay {
    /// <summary>
    /// Subclasses provide the constructor arguments and can override Tick, UpdateMovement,
    /// SpawnModel, Reset, Cleanup and the ghost-mode methods; OnSkierReady and Start are empty
    /// hooks here.
    /// </summary>
    public abstract class SkierBase {

        /// <summary>
        /// Declaration order matters. IsStopped treats STOPPED and every later value as stopped.
        /// UpdateMovement tests (int)status &lt; 2, which matches only UNINITIALIZED and
        /// BEFORE_START. SpawnModel compares against STARTANIMATION.
        /// </summary>
        public enum SkierStatus { UNINITIALIZED, BEFORE_START, STARTANIMATION, STARTING, RACING, CRASHING, STOPPED, FINISHED, FINISHANIMATION, FINISHEDCRASH }
        /// <summary>
        /// The order matters because SpawnModel tests Quality &lt;= MEDIUM, which covers both LOW
        /// and MEDIUM.
        /// </summary>
        public enum SkierQuality { LOW, MEDIUM, HIGH }

        /// <summary>
        /// Upper bound for the mount point's local height during FINISHANIMATION. A mount at y 0.4
        /// is lowered to 0.1; one at 0.05 is left where it is.
        /// </summary>
        protected const float FinishHeightLimit = 0.1f;

        public bool HighQuality;
        public bool ReadyForRace;
        public bool IsGhosted;
        public bool UsesRagdoll;
        public RaceGameData Context;
        public bool PendingPhysics;
        public bool IsPlayerControlled;
        public SkierAnimator Movement;

        /// <summary>
        /// SpawnBaseModel replaces this default with the largest distance of the model's
        /// LevelOfDetail whenever that component exists.
        /// </summary>
        public float MaxLodDistance = 200f;
        public SkierQuality Quality = SkierQuality.HIGH;

        public Transform CamTarget;
        public GameObject ModelInstance;
        public Transform RigTransform;
        public GameObject BaseInstance;

        /// <summary>
        /// Starts at BEFORE_START rather than UNINITIALIZED, so UpdateMovement updates profile
        /// items from the first call.
        /// </summary>
        private SkierStatus status = SkierStatus.BEFORE_START;

        /// <summary>
        /// Stored by SpawnBaseModel so that each later SpawnModel colours the new racing line the
        /// same way.
        /// </summary>
        private bool reversed = false;

        protected PhysicsWorld LevelData;
        public DoubleBufferedPose PhysicsState = new DoubleBufferedPose( true );

        protected Transform MountPoint;

        public SkierBaseSetup BaseSetup;
        public SkierSetup Setup;

        public SkierControllerBase Driver;

        /// <summary>
        /// The rate fields below are filled only by LoadStats, each from one profile value.
        /// </summary>
        protected bool IsForcedStopped;
        protected float PrimaryMaxRate;
        protected float SecondaryMaxRate;
        protected float PrimaryRate;
        protected float SecondaryRateMax;
        protected float TertiaryRate;

        protected string ModelName;
        protected string PrefabName;
        protected Transform LeftFootTransform;
        protected SkierRigController Ragdoll;
        /// <summary>
        /// Raised at the end of SpawnModel and read once by the next UpdateMovement. That call
        /// re-hides a ghosted skier whose model was just rebuilt.
        /// </summary>
        private bool needsSetup = false;
        protected SkierPhysicsManager ContextProvider;
        protected RacingLine RacingLineRenderer;
        protected Vector3 InitialVelocity;
        /// <summary>
        /// Set by FreezePhysics so that its work runs only once. While set, UpdateMovement skips
        /// the ground check. Only SetActive(false) clears it.
        /// </summary>
        private bool evilFlagNoCollision = false;
        protected Transform RightFootTransform;
        protected ShadowBlobCaster ShadowBlob;
        protected Transform AnimationRoot;
        /// <summary>
        /// The mount point's local position as authored, captured in SpawnBaseModel before any
        /// status change. SetStatus restores it or clamps it.
        /// </summary>
        protected Vector3 MountLocalPosition;
        protected Transform BaseTransform;
        private Transform SoundBase;
        protected SkierTracks[] Tracks;

        /// <summary>
        /// Stays null until SpawnBaseModel finds a non-null mountain object. A null or empty list
        /// turns off the ground raycast in UpdateMovement.
        /// </summary>
        protected List<MeshCollider> TrackColliders;

        protected Weather Weather;
        private MiniModeBase profile;
        /// <summary>
        /// Changed only through SetRacing, which only SetActive calls.
        /// </summary>
        private bool racing = false;

        protected SkierBase( string prefabName, string modelName, PhysicsWorld levelData, RaceGameData context, Weather weather, MiniModeBase profile, SkierPhysicsManager contextProvider ) {
            this.PrefabName = prefabName;
            this.ModelName = modelName;
            this.LevelData = levelData;
            this.Context = context;
            this.Weather = weather;
            SetProfile( profile );
            this.ContextProvider = contextProvider;
        }

        public MiniModeBase GetProfile() {
            return this.profile;
        }

        protected void SetProfile( MiniModeBase v ) {
            this.profile = v;
        }

        public SkierStatus GetStatus() {
            return this.status;
        }

        /// <summary>
        /// Repositions the mount point before storing the status. MountPoint therefore has to
        /// exist, which SpawnBaseModel ensures.
        /// </summary>
        public void SetStatus( SkierStatus v ) {
            if ( v == SkierStatus.FINISHANIMATION ) {
                Vector3 pos = MountLocalPosition;
                // If the authored height is already at or below the limit, the mount point is not
                // written and keeps its current local position.
                if ( MountLocalPosition.y > FinishHeightLimit ) {
                    pos.y = FinishHeightLimit;
                    MountPoint.localPosition = pos;
                }
            } else {
                MountPoint.localPosition = MountLocalPosition;
            }
            // Logs only the transition out of FINISHANIMATION.
            if ( this.status == SkierStatus.FINISHANIMATION && v != SkierStatus.FINISHANIMATION ) {
                Global.LogCategoryMessage( LogCat.PHYSICS, "Set FinishAnimation to " + v, null );
            }
            this.status = v;
        }

        public bool IsStopped() {
            // A forced stop counts as stopped whatever the status is.
            return IsForcedStopped || GetStatus() >= SkierStatus.STOPPED;
        }

        public bool IsRacing() {
            return this.racing;
        }

        protected void SetRacing( bool v ) {
            this.racing = v;
        }

        public int GetLevelIndex() {
            // The value returned is the physics world's step count.
            return this.LevelData.stepCount;
        }

        /// <summary>
        /// On LOW quality the first LOD distance is set to zero and the next two are halved, so 20,
        /// 60 and 120 become 0, 30 and 60. A second call on the same model halves those two
        /// distances again.
        /// </summary>
        public void ApplyLodQuality() {
            if ( this.Quality == SkierQuality.LOW ) {
                LevelOfDetail theLod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
                theLod.Distances[0] = 0f;
                theLod.Distances[1] = theLod.Distances[1] / 2f;
                theLod.Distances[2] = theLod.Distances[2] / 2f;
            }
            SkinnedMeshRenderer[] skinnedMeshes = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach ( SkinnedMeshRenderer skinnedMesh in skinnedMeshes ) {
                // With HighQuality set, skinning uses one bone per vertex; otherwise it uses four.
                skinnedMesh.quality = this.HighQuality ? SkinQuality.Bone1 : SkinQuality.Bone4;
            }
        }

        public virtual void OnSkierReady() { }

        /// <summary>
        /// Cleans up the profile before destroying the base instance.
        /// </summary>
        public virtual void Cleanup() {
            if ( GetProfile() != null ) { GetProfile().Cleanup(); }
            Object.Destroy( this.BaseInstance );
        }

        public virtual void Tick() {
            // Here the profile is dereferenced without a null check, so a skier that has a Driver
            // also needs a profile.
            if ( this.Driver != null ) { this.Driver.Update( GetProfile().IsRewinding() ); }
            if ( this.Movement != null ) {
                // After the finish, the animator's inputs are overwritten on every tick, so it
                // runs with zero turn and balance input and a fixed last-turn value of -0.5.
                if ( GetStatus() == SkierStatus.FINISHED ) {
                    this.Movement.LastTurnInput = -.5f;
                    this.Movement.BalanceInput = 0.0f;
                    this.Movement.TurnInput = 0.0f;
                }
                // The animator advances by the physics world's fixed time step, not by frame time.
                this.Movement.Update( this.LevelData.timeStep );
            }
        }

        public virtual void LoadStats() {
            // The profile state is reset first, then five profile values are copied into the rate
            // fields in the pairings shown.
            this.GetProfile().ResetState();
            this.TertiaryRate = this.GetProfile().SpeedBonus;
            this.PrimaryRate = this.GetProfile().WindStrength;
            this.SecondaryRateMax = this.GetProfile().PenaltyTime;
            this.PrimaryMaxRate = this.GetProfile().TrickScore;
            this.SecondaryMaxRate = this.GetProfile().SecondaryScore;
        }

        /// <summary>
        /// Makes every rigidbody under the model dynamic: each one detects collisions, uses
        /// gravity, gets a mass of 0.5 and starts at the InitialVelocity stored by SetActive(true).
        /// It also clears the PendingPhysics request that SetActive raised.
        /// </summary>
        public void EnableRagdoll() {
            this.PendingPhysics = false;
            Rigidbody evilFlagBody;
            foreach ( Rigidbody body in ModelInstance.GetComponentsInChildren( typeof( Rigidbody ) ) ) {
                evilFlagBody = body as Rigidbody;
                evilFlagBody.isKinematic = false;
                evilFlagBody.detectCollisions = true;
                evilFlagBody.useGravity = true;
                evilFlagBody.mass = 0.5f;
                evilFlagBody.velocity = this.InitialVelocity;
            }
        }

        /// <summary>
        /// Hides the skier by turning off the LOD component, the ghost blenders, every skinned mesh
        /// under MeshesRoot, every mesh renderer under the rig's parent, all animations and the
        /// shadow. ExitGhostMode undoes each of these steps.
        /// </summary>
        public virtual void EnterGhostMode() {

            this.IsGhosted = true;
            LevelOfDetail theLod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            theLod.enabled = false;
            GhostAlphaBlender[] blenders = BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
            if ( blenders != null ) {
                foreach ( GhostAlphaBlender blender in blenders ) {
                    blender.enabled = false;
                }
            }
            SkinnedMeshRenderer[] skinnedMeshes = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach ( SkinnedMeshRenderer skinnedMesh in skinnedMeshes ) {
                skinnedMesh.enabled = false;
            }
            MeshRenderer[] meshes = RigTransform.parent.GetComponentsInChildren<MeshRenderer>();
            foreach ( MeshRenderer mesh in meshes ) {
                mesh.enabled = false;
            }
            this.Movement.DisableAllAnimations();
            if ( this.ShadowBlob != null ) {
                this.ShadowBlob.enabled = false;
            }
        }

        public void FreezePhysics() {
            // Acts only while racing and only once until SetActive(false) clears the flag.
            if ( !IsRacing() || evilFlagNoCollision ) { return; }
            evilFlagNoCollision = true;
            Rigidbody evilFlagBody;
            foreach ( Rigidbody body in ModelInstance.GetComponentsInChildren( typeof( Rigidbody ) ) ) {
                evilFlagBody = body as Rigidbody;
                // Velocity is zeroed before the bodies turn kinematic, so they stop in place.
                evilFlagBody.velocity = Vector3.zero;
                evilFlagBody.detectCollisions = false;
                evilFlagBody.useGravity = false;
                evilFlagBody.isKinematic = true;
            }
        }

        public virtual void UpdateMovement( float dt, float rt ) {
            // Profile items are updated only while the status is UNINITIALIZED or BEFORE_START.
            if ( GetProfile() != null && (int)this.status < 2 ) {
                GetProfile().UpdateItems();
            }
            // The flag is copied and cleared before the ghost check, so it is consumed even when
            // the skier is not ghosted.
            bool tempSetup = needsSetup;
            needsSetup = false;

            // A ghosted skier is never animated. It only re-applies the ghost hiding when its
            // model has just been rebuilt.
            if ( this.IsGhosted ) {
                if ( tempSetup ) { EnterGhostMode(); }
                return;
            }

            this.Movement.Animate( dt, rt );

            // While racing, a ray is cast 10000 units straight down from the rig against each
            // track collider, stopping at the first hit. If nothing lies below the rig, physics is
            // frozen.
            if ( !this.evilFlagNoCollision && IsRacing() &&
                 this.TrackColliders != null && this.TrackColliders.Count > 0 ) {
                Ray r = new Ray( this.RigTransform.position, new Vector3( 0, -1, 0 ) );
                RaycastHit hit;
                bool mountainBeneath = false;
                for ( int i = 0; i < this.TrackColliders.Count && !mountainBeneath; i++ ) {
                    mountainBeneath |= this.TrackColliders[i].Raycast( r, out hit, 10000 );
                }

                if ( !mountainBeneath ) {
                    FreezePhysics();
                }
            }

            // Outside racing, the rt value also sets the ragdoll's world speed.
            if ( !IsRacing() && Ragdoll != null ) {
                this.Ragdoll.SetWorldSpeed( rt );
            }
        }

        public void RefreshCustomization() {
            RedressSkier();
        }

        public virtual void Reset() {
            // Rewinds the current round's key events to the start. SpawnBaseModel calls this
            // before building anything.
            this.Context.GetCurrentRound().KeyEvents.RewindKeyTo( 0 );
        }

        /// <summary>
        /// A null target clears and resets every blender; otherwise each blender follows the
        /// target's rig transform.
        /// </summary>
        public void SetGhostTarget( SkierBase target ) {
            GhostAlphaBlender[] blenders = BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
            if ( blenders != null ) {
                foreach ( GhostAlphaBlender blender in blenders ) {
                    if ( target == null ) {
                        blender.Target = null;
                        blender.Reset();
                    } else {
                        blender.Target = target.RigTransform.transform;
                    }
                }
            }
        }
        /// <summary>
        /// attach true starts racing and false ends it. Any detach request clears the freeze flag,
        /// even when the skier is already detached.
        /// </summary>
        protected void SetActive( bool attach, Vector3Data settings ) {
            if ( !attach ) {
                evilFlagNoCollision = false;
            }
            // When the state already matches, the only effect is on a detach: a visible,
            // non-ghosted skier gets ExitGhostMode, which re-enables its renderers because it is
            // not racing.
            if ( IsRacing() == attach ) {
                if ( !attach && !this.IsGhosted ) {
                    ExitGhostMode();
                }
                return;
            }
            // Attaching is refused while ghosted, so the racing flag stays false.
            if ( attach && this.IsGhosted ) { return; }

            SetRacing( attach );

            if ( !attach ) {
                // Ending a race rebuilds the model from its prefab, which also raises needsSetup.
                this.SpawnModel();
            } else {
                if ( this.Ragdoll != null ) {
                    this.Ragdoll.SetWorldFlag( false );
                }
                // This velocity is kept for EnableRagdoll. PendingPhysics marks that the ragdoll
                // has not yet been enabled.
                this.InitialVelocity = settings.ToVector3();
                PendingPhysics = true;
                if ( this.ShadowBlob != null ) {
                    this.ShadowBlob.ManualMode = false;
                }
            }
        }

        /// <summary>
        /// Replaces the body model. An early return after the old model is destroyed leaves the
        /// remaining references from the previous spawn in place.
        /// </summary>
        protected virtual void SpawnModel() {
            GameObject baseSource = GameObject.Find( PrefabName );
            if ( baseSource == null ) {
                Global.LogErrorMessage( "Could not find skier model", null );
                return;
            }
            if ( ModelInstance != null ) {
                // Object.Destroy takes effect at the end of the frame, so for that frame the old
                // and new models exist side by side.
                Object.Destroy( ModelInstance );
            }
            ModelInstance = Object.Instantiate( baseSource ) as GameObject;
            if ( ModelInstance == null ) {
                Global.LogErrorMessage( "Could not instantiate skier '" + PrefabName + "'", null );
                return;
            }

            Global.LogCategoryMessage( LogCat.PHYSICS, "SetupSkier: model setup named '" + this.ModelName + "'", null );

            ModelInstance.name = ModelName + "Model";
            // Placed at the mount point with zero local offset and rotation, so SetStatus's mount
            // adjustments move the whole model.
            ModelInstance.transform.parent = MountPoint;
            ModelInstance.transform.localPosition = Vector3.zero;
            ModelInstance.transform.localRotation = Quaternion.identity;

            Setup = ModelInstance.GetComponent<SkierSetup>();
            if ( Setup == null ) {
                Global.LogErrorMessage( "Could not find SkierSetupScript", null );
                return;
            }
            if ( this.UsesRagdoll ) {
                this.Ragdoll = ModelInstance.GetComponent<SkierRigController>();
                if ( this.Ragdoll != null ) {
                    this.Ragdoll.BuildRig();
                    this.Ragdoll.SetEnabled( true );
                    // Before the start animation, meaning UNINITIALIZED or BEFORE_START, the
                    // ragdoll is built but its solver stays off.
                    if ( this.GetStatus() < SkierStatus.STARTANIMATION ) {
                        this.Ragdoll.SetSolverFlag( false );
                    }
                }
            }
            MaterialSwitcher[] switchers = this.Setup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>();
            foreach ( MaterialSwitcher switcher in switchers ) {
                // Only switchers whose original material matches the shadow blob material are
                // changed. Their alpha becomes 0.5 in snow and 1 in all other weather.
                if ( switcher.OriginalMaterial.name == this.Setup.ShadowBlobMaterial.name ) {
                    foreach ( Material m in switcher.Materials ) {
                        Color col = m.GetColor( "_Color" );
                        col.a = ( this.Weather != global::Magic.Game.Common.User.Weather.SNOW ) ? 1.0f : 0.5f;
                        m.SetColor( "_Color", col );
                    }
                }
            }

            // The meshes are moved under the rig so they follow its motion.
            Setup.MeshesRoot.transform.parent = Setup.SkierRig.transform;

            Transform root = Setup.CamTargetRoot;
            Vector3 pos = CamTarget.localPosition;
            Quaternion rot = CamTarget.localRotation;
            Vector3 scale = CamTarget.localScale;
            // Setting parent keeps the world pose, so the saved local values are written back to
            // keep the same offsets relative to the new root.
            CamTarget.parent = root;
            CamTarget.localPosition = pos;
            CamTarget.localRotation = rot;
            CamTarget.localScale = scale;
            if ( this.SoundBase != null ) {
                pos = SoundBase.localPosition;
                rot = SoundBase.localRotation;
                scale = SoundBase.localScale;
                SoundBase.parent = root;
                SoundBase.localPosition = pos;
                SoundBase.localRotation = rot;
                SoundBase.localScale = scale;
            }
            LeftFootTransform = Setup.LeftFoot.transform;
            RightFootTransform = Setup.RightFoot.transform;
            AnimationRoot = Setup.SkierAnimationRoot;
            RigTransform = Setup.SkierRig.transform;

            // Each spawn creates a new animator bound to the newly cached transforms.
            this.Movement = new SkierAnimator( this );

            this.ShadowBlob = ModelInstance.GetComponentInChildren<ShadowBlobCaster>();
            if ( this.ShadowBlob == null ) {
                Global.LogErrorMessage( "Could not find ShadowBlobCaster", null );
            } else {
                // The shadow starts in manual mode. SetActive(true) switches it out of manual mode
                // when racing begins.
                this.ShadowBlob.ManualMode = true;
                this.ShadowBlob.RegisterTrackColliders( this.ContextProvider.TrackSimulation.Setup.SecondObjects );
            }

            Tracks = ModelInstance.GetComponentsInChildren<SkierTracks>();

            RedressSkier();
            UpdateRacingLine( this.reversed );
            ApplyLodQuality();
            // For LOW and MEDIUM, the LOD component's Start is called directly after
            // ApplyLodQuality.
            if ( this.Quality <= SkierQuality.MEDIUM ) {
                LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
                lod.Start();
            }

            ApplyEquipment();

            needsSetup = true;
        }

        /// <summary>
        /// Uses its parameter, not the stored reversed field: red when reversed, green otherwise,
        /// both at 0.35 alpha.
        /// </summary>
        public void UpdateRacingLine( bool reversed ) {
            this.RacingLineRenderer = ModelInstance.GetComponentInChildren<RacingLine>();
            if ( this.RacingLineRenderer == null ) {
                return;
            }
            this.RacingLineRenderer.LineColor = ( reversed ) ? new Color( 1, 0, 0, 0.35f ) : new Color( 0, 1, 0, 0.35f );
        }

        public void ApplyEquipment() {
            SkiEquipSwitcher[] equipSwitchers = ModelInstance.GetComponentsInChildren<SkiEquipSwitcher>();
            foreach ( SkiEquipSwitcher equipSwitcher in equipSwitchers ) {
                // This is a hard cast, so it throws if Context.Timing is not a SkierAppearance.
                // RedressSkier instead skips that case.
                SkierAppearance appearance = (SkierAppearance)( this.Context.Timing );
                // Settings values are scaled by 0.01, so a Speed of 75 is passed as 0.75.
                equipSwitcher.SetTextureAndTint( appearance.Variant, this.Context.GetSettings().Speed * 0.01f, this.Context.GetSettings().Stability * 0.01f, this.Context.GetSettings().Jump * 0.01f );
            }
        }

        /// <summary>
        /// This must run before anything that uses the model. The mount position is captured before
        /// SpawnModel so that SetStatus always returns to the authored height.
        /// </summary>
        public virtual void SpawnBaseModel( bool reversed ) {
            this.reversed = reversed;
            Reset();
            GameObject baseSource = GameObject.Find( this.PrefabName + "_Base" );
            if ( baseSource == null ) {
                Global.LogErrorMessage( "Could not find skier model base", null );
                return;
            }
            BaseInstance = Object.Instantiate( baseSource ) as GameObject;
            if ( BaseInstance == null ) {
                Global.LogErrorMessage( "Could not instantiate skier model base", null );
                return;
            }
            // The base takes the plain model name, while SpawnModel names the body ModelName +
            // "Model".
            BaseInstance.name = this.ModelName;
            BaseTransform = BaseInstance.transform;

            BaseSetup = BaseInstance.GetComponent<SkierBaseSetup>();
            if ( BaseSetup == null ) {
                Global.LogErrorMessage( "missing SkierBaseSetup.", null );
                return;
            }
            CamTarget = BaseSetup.CamTarget;
            SoundBase = BaseSetup.SoundBaseNode;
            MountPoint = BaseSetup.SkierMountPoint;
            MountLocalPosition = MountPoint.localPosition;
            SpawnModel();
            LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            if ( lod != null ) {
                this.MaxLodDistance = 0;
                // Takes the largest distance after ApplyLodQuality has run. For example, LOW
                // distances of 0, 30 and 60 give 60.
                foreach ( float d in lod.Distances ) {
                    this.MaxLodDistance = Mathf.Max( this.MaxLodDistance, d );
                }
            }

            // Mesh colliders from every non-null mountain object are appended to the list that the
            // ground raycast in UpdateMovement uses.
            foreach ( GameObject mountain in this.ContextProvider.TrackSimulation.Setup.SecondObjects ) {
                if ( mountain != null ) {
                    if ( this.TrackColliders == null ) {
                        this.TrackColliders = new List<MeshCollider>();
                    }
                    this.TrackColliders.AddRange( mountain.GetComponentsInChildren<MeshCollider>() );
                }
            }
        }

        public virtual void ExitGhostMode() {
            IsGhosted = false;
            // The ghost flag is cleared even while racing, but renderers are restored only outside
            // a race.
            if ( IsRacing() ) { return; }
            LevelOfDetail lod = Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            lod.enabled = true;
            // The LOD is refreshed after it is re-enabled so it selects a level before the meshes
            // are shown again.
            lod.Refresh();
            SkinnedMeshRenderer[] skinnedMeshes = Setup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach ( SkinnedMeshRenderer skinnedMesh in skinnedMeshes ) {
                skinnedMesh.enabled = true;
            }
            MeshRenderer[] meshes = RigTransform.parent.GetComponentsInChildren<MeshRenderer>();
            foreach ( MeshRenderer mesh in meshes ) {
                mesh.enabled = true;
            }
            GhostAlphaBlender[] blenders = BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
            if ( blenders != null ) {
                foreach ( GhostAlphaBlender blender in blenders ) {
                    blender.enabled = true;
                }
            }
            if ( this.ShadowBlob != null ) {
                this.ShadowBlob.enabled = true;
            }
        }

        public virtual void Start() { }

        public virtual void StopShadow() {
            if ( this.ShadowBlob != null ) {
                this.ShadowBlob.Stop = true;
            }
        }

        /// <summary>
        /// Copies the dress colours and blend texture index from the skier appearance onto every
        /// customizer. It does nothing when the current edition disables dress customization.
        /// </summary>
        private void RedressSkier() {
            DressCustomizer[] customizers = ModelInstance.GetComponentsInChildren<DressCustomizer>();
            XmlGameEdition gameEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            if ( customizers == null || !gameEdition.DressCustomization ) { return; }
            foreach ( DressCustomizer customizer in customizers ) {
                // A soft cast, so customizers are left unchanged when Context.Timing is not a
                // SkierAppearance.
                SkierAppearance realSkier = ( this.Context.Timing as SkierAppearance );
                if ( realSkier != null ) {
                    customizer.Color0 = realSkier.DressColor1;
                    customizer.Color1 = realSkier.DressColor2;
                    customizer.ColorblendTexture = realSkier.DressIndex;
                }
            }
        }
    }

}
