/*
 * Runs a pickup game along the track. Items configured for the named track are placed beside the
 * path, bob and spin, and are collected when the skier comes within 1.5 units. Initialize builds
 * templates and spawns copies, and Update handles visibility, pickups and timed ski boosts,
 * appending one ReplayOptions record to Events per pickup. itemActive runs parallel to items by
 * index, and ArcadeState snapshots the pickup counters so they can be restored.
 */
using System.Collections.Generic;
using App.Controls;
using App.Globals;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Circuits;
using Configuration;
using Geometry;
using LightmapTransfer;
using UnityEngine;

namespace App.Replay
{
  public class ArcadeMode : MiniModeBase
  {
    /// <summary>
    /// Distance is the track distance used for the visibility window and the bob phase, and
    /// GroundNormal is the sideways axis used for both the placement offset and the bobbing.
    /// </summary>
    private class SpawnedItem
    {
      public ArcadeMode.ItemKind Kind;
      public ArcadeMode.ItemKind MysteryKind;
      public float Oscillation;
      public Vector3Data Position;
      public GameObject Instance;
      public Vector3Data GroundNormal;
      public float Distance;
    }

    /// <summary>
    /// Values index itemTemplates, so this order must match the order in which CreateSymbolRoot
    /// adds the template children.
    /// </summary>
    public enum ItemKind
    {
      Star,
      Exclamation,
      Agile,
      Edgy,
      Fast,
      Interrogation
    }

    private int starCount;
    /// <summary>
    /// Seconds left on a ski stat bonus; when it runs out the stats are rebuilt from the base
    /// settings.
    /// </summary>
    private float skiBoostTimer;
    private Transform rootNode;
    /// <summary>
    /// Set once a powerup is spent in the current BoostTimer window, so that window spends only
    /// one.
    /// </summary>
    private bool boostUsed;
    private int speedPowerups;
    /// <summary>
    /// Parallel to items by index, and false once an item is collected.
    /// </summary>
    private List<bool> itemActive = new List<bool>();
    private List<ArcadeMode.SpawnedItem> items = new List<ArcadeMode.SpawnedItem>();
    private List<GameObject> itemTemplates = new List<GameObject>();
    private PathSegment trackPath;
    protected string TrackName;

    public ArcadeMode(string trackName, PathSegment path)
    {
      this.TrackName = trackName;
      this.trackPath = path;
    }

    public override MiniModeBase.MiniModeState CreateState()
    {
      return (MiniModeBase.MiniModeState) new ArcadeMode.ArcadeState();
    }

    public override void Cleanup()
    {
      // Destroying the root also removes every spawned item parented under it.
      if ((Object) this.rootNode != (Object) null)
        Object.Destroy((Object) ((Component) this.rootNode).gameObject);
      base.Cleanup();
    }

    protected override void Initialize()
    {
      base.Initialize();
      // Without the symbol root there are no templates, so no items are loaded and itemActive
      // stays empty.
      if (!this.CreateSymbolRoot())
        return;
      this.LoadItems(this.TrackName);
      // One entry per loaded item, so itemActive[i] always refers to items[i].
      for (int index = 0; index < this.items.Count; ++index)
        this.itemActive.Add(true);
    }

    protected void SetRenderersEnabled(GameObject target, bool enabled)
    {
      foreach (Renderer componentsInChild in target.GetComponentsInChildren<Renderer>())
        componentsInChild.enabled = enabled;
    }

    public void UpdateItemVisibility()
    {
      float num = this.GameContext.GetProgress();
      for (int index = 0; index < this.items.Count; ++index)
      {
        // An active item is shown from 50 units behind to 500 units ahead of progress; at progress
        // 1000 only distances in (950, 1500) are visible.
        if (this.itemActive[index] && (double) this.items[index].Distance < (double) num + 500.0 && (double) this.items[index].Distance > (double) num - 50.0)
          this.SetRenderersEnabled(this.items[index].Instance, true);
        else
          this.SetRenderersEnabled(this.items[index].Instance, false);
      }
    }

    public override void Update()
    {
      base.Update();
      this.UpdateSpeedBoost();
      float pickupRadius = 1.5f;
      // Comparing squared lengths avoids a square root; 1.5 squared is 2.25.
      float pickupRadiusSqr = pickupRadius * pickupRadius;
      float progress = this.GameContext.GetProgress();
      float time = this.TimeSource.GetElapsedTime();
      float timeStep = this.TimeSource.timeStep;
      // The ski bonus counts down by the physics time step, so it lasts 7 seconds of simulated
      // time.
      if ((double) this.skiBoostTimer > 0.0)
      {
        this.skiBoostTimer -= timeStep;
        if ((double) this.skiBoostTimer <= 0.0)
        {
          Global.LogMessage("restore ski settings");
          // Replaces SkiStats with a fresh copy of the base settings, undoing whichever ski bonus
          // was applied.
          this.SkiStats = new SkiSettings(this.GameContext.Context.GetSettings());
          this.SetLocked(true);
        }
      }
      for (int index = 0; index < this.items.Count; ++index)
      {
        if (this.itemActive[index])
        {
          // Pickup is tested against the bobbed position, so it follows where the item is drawn.
          Vector3Data position = this.UpdateOscillation(this.items[index], time);
          if ((double) this.items[index].Distance < (double) progress + 500.0 && (double) this.items[index].Distance > (double) progress - 50.0)
            this.SetRenderersEnabled(this.items[index].Instance, true);
          else
            this.SetRenderersEnabled(this.items[index].Instance, false);
          if ((double) (position - this.GameContext.Position()).SqrMagnitude() < (double) pickupRadiusSqr)
          {
            ArcadeMode.ItemKind kind = this.items[index].Kind;
            // A mystery item grants the kind stored for it in configuration.
            if (kind == ArcadeMode.ItemKind.Interrogation)
              kind = this.items[index].MysteryKind;
            ReplayOptions options = new ReplayOptions();
            options.ReplayData = kind;
            ReplayOptions record = options;
            switch (kind)
            {
              case ArcadeMode.ItemKind.Star:
                ++this.starCount;
                // Every fifth star becomes one speed powerup and restarts the count, so the Index
                // written below is 0 in that case.
                if (this.starCount == 5)
                {
                  ++this.speedPowerups;
                  this.starCount = 0;
                  Global.LogMessage("got speed powerup " + (object) this.speedPowerups);
                  ReplayOptions speedOptions = new ReplayOptions();
                  speedOptions.Mode = ReplayOptions.SpeedMode.Slow;
                  speedOptions.Frame = this.speedPowerups;
                  record = speedOptions;
                }
                record.Index = this.starCount;
                break;
              case ArcadeMode.ItemKind.Exclamation:
                this.ExtraVelocity = this.GameContext.GetVelocity() * 0.5f;
                this.SetFinalized(true);
                break;
              case ArcadeMode.ItemKind.Agile:
                Global.LogMessage("collected agile ski");
                // Each ski kind starts from the base settings and adds one bonus for 7 seconds:
                // Agile +30 speed, Edgy +50 stability, Fast +50 jump. A new ski replaces the
                // previous bonus and restarts the timer.
                this.SkiStats.Jump = this.GameContext.Context.GetSettings().Jump;
                this.SkiStats.Speed = this.GameContext.Context.GetSettings().Speed + 30;
                this.SkiStats.Stability = this.GameContext.Context.GetSettings().Stability;
                this.SetLocked(true);
                this.skiBoostTimer = 7f;
                break;
              case ArcadeMode.ItemKind.Edgy:
                Global.LogMessage("collected edgy ski");
                this.SkiStats.Jump = this.GameContext.Context.GetSettings().Jump;
                this.SkiStats.Speed = this.GameContext.Context.GetSettings().Speed;
                this.SkiStats.Stability = this.GameContext.Context.GetSettings().Stability + 50;
                this.SetLocked(true);
                this.skiBoostTimer = 7f;
                break;
              case ArcadeMode.ItemKind.Fast:
                Global.LogMessage("collected fast ski");
                this.SkiStats.Jump = this.GameContext.Context.GetSettings().Jump + 50;
                this.SkiStats.Speed = this.GameContext.Context.GetSettings().Speed;
                this.SkiStats.Stability = this.GameContext.Context.GetSettings().Stability;
                this.SetLocked(true);
                this.skiBoostTimer = 7f;
                break;
            }
            // Every pickup adds one record and deactivates the item so it cannot be collected
            // twice.
            this.Events.Add((RecordBase) record);
            this.itemActive[index] = false;
            this.SetRenderersEnabled(this.items[index].Instance, false);
          }
        }
      }
      // Rotation runs for all items, including collected ones, which are only hidden.
      this.RotateItems(time);
    }

    public override void UpdateItems()
    {
      base.UpdateItems();
      // Uses Unity's frame time rather than the physics clock, and shows every item whether or not
      // it was collected.
      float time = Time.time;
      foreach (ArcadeMode.SpawnedItem current in this.items)
      {
        this.SetRenderersEnabled(current.Instance, true);
        this.UpdateOscillation(current, time);
      }
      this.RotateItems(time);
    }

    private void UpdateSpeedBoost()
    {
      // One powerup fires per period in which BoostTimer is positive; boostUsed resets only once
      // BoostTimer is back at zero or below.
      if ((double) this.BoostTimer > 0.0)
      {
        if (this.speedPowerups > 0 && !this.boostUsed)
        {
          Vector3Data normal = this.GameContext.GetVelocity();
          Vector3Data direction = normal;
          direction.NormalizeInPlace();
          // Adds 10 along the travel direction, so velocity (0,0,20) becomes (0,0,30).
          this.ExtraVelocity = normal + direction * 10f;
          this.SetFinalized(true);
          --this.speedPowerups;
          this.boostUsed = true;
          // Frame holds the powerups left after spending this one.
          this.Events.Add((RecordBase) new ReplayOptions()
          {
            Mode = ReplayOptions.SpeedMode.Fast,
            Frame = this.speedPowerups
          });
        }
      }
      else
        this.boostUsed = false;
    }

    private void LoadItems(string trackName)
    {
      // A missing section leaves items empty and only logs an error.
      XmlGameMiniModes xmlGameMiniModes = AppConfig.GetSection<XmlGameMiniModes>();
      if (xmlGameMiniModes == null)
      {
        Global.LogErrorMessage("GamePlayTimeAttack: could not load XmlGameMiniModes");
      }
      else
      {
        foreach (XmlGameMiniModes.ArcadeInfo current in xmlGameMiniModes.Arcade)
        {
          // Track names match case-insensitively, and only the first matching entry is used
          // because of the break below.
          if (current.TrackName.Equals(trackName, System.StringComparison.InvariantCultureIgnoreCase))
          {
            for (int index = 0; index < current.ArcadeItems.Count; ++index)
            {
              XmlGameMiniModes.ArcadeItem arcadeItem = current.ArcadeItems[index];
              ArcadeMode.SpawnedItem item = new ArcadeMode.SpawnedItem();
              item.Distance = arcadeItem.Dist;
              // The configured type is cast straight to ItemKind and later used as an index into
              // itemTemplates.
              item.Kind = (ArcadeMode.ItemKind) arcadeItem.Type;
              float offset = arcadeItem.Offset;
              item.MysteryKind = (ArcadeMode.ItemKind) arcadeItem.MysteryType;
              item.Oscillation = arcadeItem.Oscillate;
              Vector3Data trackPoint = this.trackPath.GetPointAtDistance(item.Distance);
              float pathParameter = this.trackPath.GetParameter(item.Distance);
              Vector3Data tangent;
              this.trackPath.GetTangent(out tangent, pathParameter);
              // Crossing the tangent with down gives a horizontal vector across the track; Offset
              // moves the item sideways along it, and bobbing later uses the same axis.
              Vector3Data normal = Vector3Data.Cross(tangent, -Vector3Data.Up);
              item.GroundNormal = normal;
              item.Position = trackPoint + normal * offset;
              Vector3Data rayStart = item.Position;
              // A vertical sweep from height 5000 to -5000 finds the ground under the item; items
              // with no ground hit are logged and dropped.
              rayStart.Y = 5000f;
              Vector3Data rayEnd = rayStart;
              rayEnd.Y = -rayEnd.Y;
              SweepHit hit;
              if (!this.TimeSource.Sweep(out hit, rayStart, rayEnd))
              {
                Global.LogErrorMessage("ground not found on pos: " + (object) item.Position);
              }
              else
              {
                item.Position.Y = hit.point.Y + 0.8f;
                if ((Object) this.itemTemplates[(int) item.Kind] != (Object) null)
                {
                  item.Instance = Object.Instantiate((Object) this.itemTemplates[(int) item.Kind]) as GameObject;
                  if ((Object) item.Instance == (Object) null)
                  {
                    Global.LogErrorMessage("could not create item type: " + (object) item.Kind);
                    // A failed instantiation skips the item, so it is not added to items.
                    continue;
                  }
                  ((Object) item.Instance).name = ((Object) this.itemTemplates[(int) item.Kind]).name + "_" + (object) index;
                  item.Instance.transform.parent = this.rootNode;
                  item.Instance.transform.position = item.Position.ToVector3();
                  this.SetRenderersEnabled(item.Instance, true);
                }
                else
                  Global.LogErrorMessage(item.Kind + " not found.");
                this.items.Add(item);
              }
            }
            break;
          }
        }
        if (this.items.Count <= 0)
          Global.LogWarning("GamePlayArcade: no items found.");
      }
    }

    public override void SetVisible(bool visible)
    {
      // Toggling the root shows or hides every spawned item at once.
      if ((Object) this.rootNode != (Object) null)
        ((Component) this.rootNode).gameObject.SetActive(visible);
    }

    private bool CreateSymbolRoot()
    {
      // Templates live under this scene object, and if it is absent the mode runs with no items.
      GameObject gameObject = GameObject.Find("MiniMode-Arcade-Symbols");
      if ((Object) gameObject == (Object) null)
      {
        Global.LogInfo("MiniMode-Symbol not found.");
        return false;
      }
      GameObject target = new GameObject("RootNode");
      target.transform.parent = gameObject.transform;
      this.rootNode = target.transform;
      // Added in ItemKind order so that a kind's numeric value selects its template.
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("star")).gameObject);
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("exclamation_mark")).gameObject);
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("ski_green")).gameObject);
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("ski_blue")).gameObject);
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("ski_red")).gameObject);
      this.itemTemplates.Add(((Component) gameObject.transform.FindChild("interrogation_mark")).gameObject);
      // Templates are hidden so only the spawned copies render.
      foreach (GameObject template in this.itemTemplates)
        this.SetRenderersEnabled(template, false);
      return true;
    }

    private Vector3Data UpdateOscillation(ArcadeMode.SpawnedItem item, float time)
    {
      Vector3Data position = item.Position;
      // Items with zero amplitude keep their resting position, and their object is not moved.
      if ((double) item.Oscillation != 0.0)
      {
        // Phase depends on track distance so neighbouring items bob out of step; an item at
        // distance 400 is 100 radians ahead of one at 0, and amplitude 0.5 swings it ±0.5 along
        // GroundNormal.
        float num = MathUtil.Sin((float) ((double) time * 2.0 + (double) item.Distance * 0.25)) * item.Oscillation;
        position = item.Position + item.GroundNormal * num;
        item.Instance.transform.position = position.ToVector3();
      }
      return position;
    }

    private void RotateItems(float time)
    {
      // All items share one yaw of 100 degrees per unit of the given time.
      float num = time * 100f;
      for (int index = 0; index < this.items.Count; ++index)
      {
        GameObject instance = this.items[index].Instance;
        if (!((Object) instance == (Object) null))
          instance.transform.localRotation = Quaternion.AngleAxis(num, Vector3.up);
      }
    }

    /// <summary>
    /// Snapshot of the arcade pickup state on top of the base state, for restoring the mode later.
    /// </summary>
    public class ArcadeState : MiniModeBase.MiniModeState
    {
      private List<bool> itemActive;
      private int starCount;
      private float skiBoostTimer;
      private bool boostUsed;
      private int speedPowerups;

      public override void CopyTo(MiniModeBase mode)
      {
        base.CopyTo(mode);
        // For other mode types only the base fields are copied.
        if (!(mode is ArcadeMode))
          return;
        ArcadeMode arcadeMode = mode as ArcadeMode;
        // Refills the mode's existing list rather than replacing it, then reapplies visibility so
        // collected items vanish and restored ones reappear.
        arcadeMode.itemActive.Clear();
        arcadeMode.itemActive.AddRange((IEnumerable<bool>) this.itemActive);
        arcadeMode.starCount = this.starCount;
        arcadeMode.skiBoostTimer = this.skiBoostTimer;
        arcadeMode.boostUsed = this.boostUsed;
        arcadeMode.speedPowerups = this.speedPowerups;
        arcadeMode.UpdateItemVisibility();
      }

      public override void CopyFrom(MiniModeBase mode)
      {
        base.CopyFrom(mode);
        if (!(mode is ArcadeMode))
          return;
        ArcadeMode arcadeMode = mode as ArcadeMode;
        // Copies into a new list so later pickups do not alter this snapshot.
        this.itemActive = new List<bool>();
        this.itemActive.AddRange((IEnumerable<bool>) arcadeMode.itemActive);
        this.starCount = arcadeMode.starCount;
        this.skiBoostTimer = arcadeMode.skiBoostTimer;
        this.boostUsed = arcadeMode.boostUsed;
        this.speedPowerups = arcadeMode.speedPowerups;
      }
    }
  }
}
