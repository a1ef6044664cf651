/*
 * Sorts objects into a grid of square cells on the x/z plane, each object having numbered LOD
 * children, and can combine each cell's meshes per LOD level and material into new static parts.
 * Rebuild sorts the component's children under "single" and "merged" roots and then fills the
 * grid. It builds either from single objects through RegisterChildren, or by parsing the names of
 * parts merged earlier. MergeAllCells writes combined parts under the merged root and hides the
 * source renderers. UpdateLods picks a level per cell from distance and view direction, and
 * ApplyLod switches renderers. The shared gridOffsetX/Y fields map world coordinates to
 * non-negative cell indices in every conversion, and CellGrid stores the cells as growable
 * columns.
 */
namespace LightmapTransfer
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using App.Globals;
  using UnityEngine;

  public class MergedLodGrid : MonoBehaviour
  {
    /// <summary>
    /// Holds all cells. Rebuild replaces it with a new grid, so whatever was registered before is
    /// dropped on each rebuild.
    /// </summary>
    private MergedLodGrid.CellGrid grid = new MergedLodGrid.CellGrid();
    /// <summary>
    /// Side length of a cell in world units on both x and z. All world/cell conversions and the LOD
    /// distance thresholds use it.
    /// </summary>
    public float CellSize = 100f;
    public float LodFarDistance = 800f;
    public static Transform RootTransform;
    public float LodNearDistance = 300f;
    /// <summary>
    /// Set only by the edit-mode branch of Rebuild. It chooses DestroyImmediate over Destroy,
    /// because Destroy is not allowed outside play mode.
    /// </summary>
    private bool isEditing;
    private Transform mergedRoot;
    private Transform singleRoot;
    /// <summary>
    /// Added to a truncated world/CellSize value to get a cell index, so the lowest occupied cell
    /// becomes 0. Set by the Build methods and raised by RegisterChildren when an item falls left
    /// of or below the grid.
    /// </summary>
    private int gridOffsetX;
    private int gridOffsetY;

    /// <summary>
    /// Files one item for the given object under the cell at its x/z position: its children become
    /// LOD objects. Grows and shifts the grid as needed, and creates the cell on first use.
    /// </summary>
    public void RegisterChildren(Transform parent)
    {
      MergedLodGrid.GridItem2 item;
      List<GameObject> lodObjects;
      int i;
      int lodIndex;
      Transform child;
      string suffix;
      int cellX;
      int cellY;
      MergedLodGrid.GridCell cell;
      item = default(MergedLodGrid.GridItem2);
      item.Position = new Vector2(parent.position.x, parent.position.z);
      item.LodObjects = new GameObject[parent.childCount];
      item.SourceObject = parent.gameObject;
      lodObjects = new List<GameObject>();
      for (i = 0; i < parent.childCount; i++)
      {
        lodIndex = 0;
        child = parent.GetChild(i);
        // The LOD index is the last character of the child's name, so "Rock_LOD2" goes to slot 2.
        // Children whose name does not end in a digit are skipped.
        suffix = child.name.Substring(parent.GetChild(i).name.Length - 1, 1);
        if (Int32.TryParse(suffix, out lodIndex))
        {
          // This array is sized by the child count, so a digit at or past that count lands only in
          // the list.
          if (lodIndex < item.LodObjects.Length)
          {
            item.LodObjects[lodIndex] = child.gameObject;
          }
          // Pads the list with nulls so the slot exists. Children ending in 0 and 2 give [LOD0,
          // null, LOD2].
          while (lodObjects.Count < lodIndex + 1)
          {
            lodObjects.Add((GameObject) null);
          }
          lodObjects[lodIndex] = child.gameObject;
        }
      }
      // When the counts differ (gaps, skipped children, large digits), the list replaces the
      // array. Either way the array length ends up as the highest LOD digit plus one, or zero when
      // no child ends in a digit.
      if (lodObjects.Count != parent.childCount)
      {
        item.LodObjects = lodObjects.ToArray();
      }
      // The cast truncates toward zero. With CellSize 100 and offset 0, x = -150 gives cell -1.
      // The grid then gains a column, its contents shift right by one, the offset becomes 1, and
      // the recomputed cell is 0.
      cellX = this.WorldToCellX(item.Position.x);
      cellY = this.WorldToCellY(item.Position.y);
      if (cellX < 0 || cellY < 0)
      {
        if (cellX < 0)
        {
          // The grid must grow before the shift, since Shift discards whatever moves past the last
          // column.
          grid.SetWidth(grid.GetWidth() - cellX);
          grid.Shift(-cellX, 0);
          this.gridOffsetX -= cellX;
        }
        if (cellY < 0)
        {
          grid.SetHeight(grid.GetHeight() - cellY);
          grid.Shift(0, -cellY);
          this.gridOffsetY -= cellY;
        }
        cellX = this.WorldToCellX(item.Position.x);
        cellY = this.WorldToCellY(item.Position.y);
      }
      // Overflow on the high side only extends the grid; existing indices stay valid, so no shift
      // is needed.
      if (cellX >= grid.GetWidth())
      {
        grid.SetWidth(cellX + 1);
      }
      if (cellY >= grid.GetHeight())
      {
        grid.SetHeight(cellY + 1);
      }
      // Cells are created lazily, the first time an item lands in them.
      cell = grid.GetCell(cellX, cellY) as MergedLodGrid.GridCell;
      if (cell == null)
      {
        cell = new MergedLodGrid.GridCell();
        cell.CurrentLod = 0;
        grid.SetCell(cellX, cellY, cell);
      }
      cell.Items.Add(item);
    }

    /// <summary>
    /// For every non-empty cell and every LOD index, builds combined meshes per material as new
    /// static objects under mergedRoot and disables the source renderers. The grid must already be
    /// filled. If a root is missing, Rebuild(false) runs first and refills the grid. Earlier merged
    /// output is destroyed before building.
    /// </summary>
    public void MergeAllCells()
    {
      if (this.mergedRoot == null || this.singleRoot == null)
      {
        this.Rebuild(false);
      }
      this.ClearMerged();
      for (int x = 0; x < grid.GetWidth(); x++)
      {
        for (int y = 0; y < grid.GetHeight(); y++)
        {
          MergedLodGrid.GridCell cell = grid.GetCell(x, y) as MergedLodGrid.GridCell;
          if (cell == null)
          {
            continue;
          }
          if (cell.Items.Count == 0)
          {
            continue;
          }
          // The cell gets as many levels as its longest LodObjects array. Items lacking a level
          // are skipped at that level.
          int lodCount = 0;
          for (int i = 0; i < cell.Items.Count; i++)
          {
            lodCount = Math.Max(lodCount, cell.Items[i].LodObjects.Length);
          }
          cell.LodLevels = new MergedLodGrid.LodLevel[lodCount];
          // Temporary holder. It collects the levels on its LevelOfDetail and is destroyed once
          // its children are moved out.
          GameObject cellObject = new GameObject("grid(" + x + "-" + y + ")");
          cellObject.transform.parent = this.mergedRoot;
          cellObject.isStatic = true;
          LevelOfDetail lod = cellObject.AddComponent<LevelOfDetail>();
          for (int lodIndex = 0; lodIndex < lodCount; lodIndex++)
          {
            // Materials are keyed by name, so distinct materials sharing a name form one group and
            // use the first material found. The index is the order first seen and is shared by
            // combineLists and materials.
            var materialIndices = new Dictionary<string, int>();
            List<Material> materials = new List<Material>();
            int materialCount = 0;
            for (int i = 0; i < cell.Items.Count; i++)
            {
              if (cell.Items[i].LodObjects.Length <= lodIndex || cell.Items[i].LodObjects[lodIndex] == null)
              {
                continue;
              }
              MergedLodGrid.GridItem2 item = cell.Items[i];
              Material material = item.LodObjects[lodIndex].renderer.sharedMaterial;
              if (!materialIndices.ContainsKey(material.name))
              {
                materialIndices.Add(material.name, materialCount++);
                materials.Add(material);
              }
            }
            cell.LodLevels[lodIndex] = default(MergedLodGrid.LodLevel);
            cell.LodLevels[lodIndex].Renderers = new List<GameObject>(materialIndices.Count);
            List<CombineInstance>[] combineLists = new List<CombineInstance>[materialIndices.Count];
            for (int i = 0; i < materialIndices.Count; i++)
            {
              combineLists[i] = new List<CombineInstance>();
            }
            for (int i = 0; i < cell.Items.Count; i++)
            {
              if (cell.Items[i].LodObjects.Length <= lodIndex || cell.Items[i].LodObjects[lodIndex] == null)
              {
                continue;
              }
              // Baking localToWorldMatrix puts the vertices in world space. The new part is
              // created at the origin, and setting its parent keeps its world position, so it
              // renders in place.
              CombineInstance combine = default(CombineInstance);
              int materialIndex = -1;
              if (!materialIndices.TryGetValue(cell.Items[i].LodObjects[lodIndex].renderer.sharedMaterial.name, out materialIndex))
              {
                Global.LogErrorMessage("material not found", null);
              }
              else
              {
                MeshFilter meshFilter = cell.Items[i].LodObjects[lodIndex].GetComponent<MeshFilter>();
                if (meshFilter != null && materialIndex > -1)
                {
                  combine.mesh = meshFilter.sharedMesh;
                  combine.transform = meshFilter.transform.localToWorldMatrix;
                  combineLists[materialIndex].Add(combine);
                }
                else
                {
                  Global.LogErrorMessage("error, meshfilter/material not found", null);
                }
                // The source renderer is hidden once its mesh is queued, even when no mesh filter
                // was found.
                cell.Items[i].LodObjects[lodIndex].renderer.enabled = false;
              }
            }
            GameObject lodObject = new GameObject("grid(" + x + "-" + y + ")_LOD" + lodIndex);
            lodObject.transform.parent = cellObject.transform;
            lodObject.isStatic = true;
            for (int materialIndex = 0; materialIndex < materialIndices.Count; materialIndex++)
            {
              if (combineLists[materialIndex] == null)
              {
                Global.LogErrorMessage("combinelist is null", null);
                continue;
              }
              // Counts the batches of this material. The count appears in the part name that
              // ParseCellName reads back.
              int partIndex = 0;
              for (int next = 0; next < combineLists[materialIndex].Count; )
              {
                List<CombineInstance> batch = new List<CombineInstance>();
                CombineInstance first = combineLists[materialIndex][next];
                int vertexCount = first.mesh.vertexCount;
                // Batches add meshes while the running total, which includes the next mesh, stays
                // under 65000, below the 65535-vertex limit of 16-bit mesh indices. For example,
                // meshes of 30000, 30000 and 10000 vertices give a batch of two (60000, then 70000
                // stops it) and a batch of one. A single mesh above the limit still forms its own
                // batch, since an empty batch always accepts one.
                while (next < combineLists[materialIndex].Count && (batch.Count == 0 || vertexCount < 65000))
                {
                  batch.Add(combineLists[materialIndex][next]);
                  next++;
                  // Math.Min keeps the lookahead index in range after the last mesh; the loop then
                  // stops on the count check.
                  vertexCount += combineLists[materialIndex][Math.Min(next, combineLists[materialIndex].Count - 1)].mesh.vertexCount;
                }
                CombineInstance[] batchArray = batch.ToArray();
                GameObject part = new GameObject();
                // The name format grid(x-y)_matM_partP_LODL is what ParseCellName expects.
                part.name = "grid(" + x + "-" + y + ")_mat" + materialIndex + "_part" + partIndex + "_LOD" + lodIndex;
                part.AddComponent(typeof(MeshFilter));
                part.AddComponent(typeof(MeshRenderer));
                part.GetComponent<MeshFilter>().sharedMesh = new Mesh();
                // With mergeSubMeshes true the result has one submesh, so one shared material
                // covers it.
                part.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(batchArray, true);
                part.GetComponent<MeshRenderer>().sharedMaterial = materials[materialIndex];
                part.SetActive(true);
                part.transform.parent = lodObject.transform;
                part.isStatic = true;
                // Only LOD 0 parts start visible and cast shadows. No part receives shadows.
                bool isFirstLod = lodIndex == 0;
                part.renderer.receiveShadows = false;
                part.renderer.castShadows = isFirstLod;
                part.renderer.enabled = isFirstLod;
                cell.LodLevels[lodIndex].Renderers.Add(part);
                partIndex++;
              }
            }
            // A level with a single part uses that part directly. The part is moved up to the cell
            // holder and registered, and the now empty level object is detached and destroyed.
            if (lodObject.transform.childCount == 1)
            {
              Transform onlyPart = lodObject.transform.GetChild(0);
              onlyPart.parent = lodObject.transform.parent;
              lodObject.transform.parent = null;
              lod.AddLevel(onlyPart);
              if (this.isEditing)
              {
                UnityEngine.Object.DestroyImmediate(lodObject);
              }
              else
              {
                UnityEngine.Object.Destroy(lodObject);
              }
            }
            else
            {
              lod.AddLevel(lodObject.transform);
            }
            for (int i = 0; i < cell.Items.Count; i++)
            {
              if (cell.Items[i].LodObjects.Length > lodIndex && cell.Items[i].LodObjects[lodIndex] != null)
              {
                cell.Items[i].LodObjects[lodIndex].renderer.enabled = false;
              }
            }
          }
          // Walks backward because reparenting removes a child from this list. Level objects were
          // added in LOD order, so index 0 is the LOD 0 entry. It receives its own LevelOfDetail
          // with the holder's levels, since the holder and its component are destroyed next.
          for (int i = cellObject.transform.childCount - 1; i >= 0; i--)
          {
            Transform child = cellObject.transform.GetChild(i);
            child.parent = cellObject.transform.parent;
            if (i == 0)
            {
              LevelOfDetail childLod = child.gameObject.AddComponent<LevelOfDetail>();
              foreach (Transform level in lod.LodRoot)
              {
                childLod.AddLevel(level);
              }
            }
          }
          if (this.isEditing)
          {
            UnityEngine.Object.DestroyImmediate(cellObject);
          }
          else
          {
            UnityEngine.Object.Destroy(cellObject);
          }
        }
      }
      if (this.mergedRoot != null)
      {
        this.mergedRoot.gameObject.isStatic = true;
      }
    }

    /// <summary>
    /// Shows (or hides) LOD 0 of every single object, hides every other level, and resets each
    /// cell's CurrentLod to 0; merged parts are untouched. UpdateLods only reapplies a cell when
    /// its level changes, so cells that stay at 0 keep this state until a forced update.
    /// </summary>
    public void SetSingleVisible(bool visible)
    {
      for (int x = 0; x < grid.GetWidth(); x++)
      {
        for (int y = 0; y < grid.GetHeight(); y++)
        {
          MergedLodGrid.GridCell cell = grid.GetCell(x, y) as MergedLodGrid.GridCell;
          if (cell == null)
          {
            continue;
          }
          if (cell.Items == null)
          {
            continue;
          }
          cell.CurrentLod = 0;
          foreach (MergedLodGrid.GridItem2 item in cell.Items)
          {
            for (int i = 0; i < item.LodObjects.Length; i++)
            {
              if (item.LodObjects[i] != null)
              {
                item.LodObjects[i].renderer.enabled = i != 0 ? false : visible;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Merged levels take precedence over single items when present. An index with no level, such
    /// as 2 in a two-level cell, disables every renderer of the cell. castShadows is on only for
    /// level 0's renderers.
    /// </summary>
    private void ApplyLod(MergedLodGrid.GridCell cell, int lodIndex)
    {
      if (cell.LodLevels != null && cell.LodLevels.Length > 0)
      {
        for (int i = 0; i < cell.LodLevels.Length; i++)
        {
          for (int j = 0; j < cell.LodLevels[i].Renderers.Count; j++)
          {
            cell.LodLevels[i].Renderers[j].renderer.enabled = i == lodIndex;
            cell.LodLevels[i].Renderers[j].renderer.castShadows = i == 0;
            cell.LodLevels[i].Renderers[j].renderer.receiveShadows = false;
          }
        }
      }
      else if (cell.Items != null)
      {
        foreach (MergedLodGrid.GridItem2 item in cell.Items)
        {
          for (int i = 0; i < item.LodObjects.Length; i++)
          {
            if (item.LodObjects[i] != null)
            {
              item.LodObjects[i].renderer.enabled = i == lodIndex;
            }
          }
        }
      }
      else
      {
        Global.LogInfo("cell contains no single or merged items");
      }
    }

    /// <summary>
    /// Refills the grid from the parts already under mergedRoot. Cell coordinates and LOD index
    /// come from the part names, not from positions. Names that fail to parse are logged and
    /// skipped. Each child needs a renderer for the bounds.
    /// </summary>
    private void BuildFromMerged()
    {
      List<MergedLodGrid.CellNameInfo> infos;
      Vector2 min;
      Vector2 max;
      int lodCount;
      int i;
      MergedLodGrid.CellNameInfo info;
      int width;
      int height;
      infos = new List<MergedLodGrid.CellNameInfo>();
      min = new Vector2(float.MaxValue, float.MaxValue);
      max = new Vector2(float.MinValue, float.MinValue);
      lodCount = 0;
      for (i = this.mergedRoot.childCount - 1; i >= 0; i--)
      {
        info = this.ParseCellName(this.mergedRoot.GetChild(i).gameObject);
        if (info == null)
        {
          Global.LogErrorMessage("error, could not parse merged cell name " + this.mergedRoot.GetChild(i).name, null);
        }
        else
        {
          min.x = Mathf.Min(min.x, info.Root.renderer.bounds.center.x - this.CellSize * 0.5f);
          min.y = Mathf.Min(min.y, info.Root.renderer.bounds.center.z - this.CellSize * 0.5f);
          max.x = Mathf.Max(max.x, info.Root.renderer.bounds.center.x + this.CellSize * 0.5f);
          max.y = Mathf.Max(max.y, info.Root.renderer.bounds.center.z + this.CellSize * 0.5f);
          lodCount = Math.Max(lodCount, info.LodIndex + 1);
          infos.Add(info);
        }
      }
      // Example: renderer centers padded by half a cell span x from -250 to 150 with CellSize 100.
      // That gives offset (int)2.5 = 2 and width (int)4 + 1 = 5.
      this.gridOffsetX = (int) (-min.x / this.CellSize);
      this.gridOffsetY = (int) (-min.y / this.CellSize);
      width = (int) ((max.x - min.x) / this.CellSize) + 1;
      height = (int) ((max.y - min.y) / this.CellSize) + 1;
      grid.SetWidth(width);
      grid.SetHeight(height);
      foreach (MergedLodGrid.CellNameInfo cellInfo in infos)
      {
        int cellX = cellInfo.GridX;
        int cellY = cellInfo.GridY;
        MergedLodGrid.GridCell cell = grid.GetCell(cellX, cellY) as MergedLodGrid.GridCell;
        if (cell == null)
        {
          cell = new MergedLodGrid.GridCell();
          // Every cell gets the same number of levels, the highest LOD index seen in any name plus
          // one. A cell without parts at some level keeps an empty list there.
          cell.LodLevels = new MergedLodGrid.LodLevel[lodCount];
          for (int j = 0; j < lodCount; j++)
          {
            cell.LodLevels[j] = default(MergedLodGrid.LodLevel);
            cell.LodLevels[j].Renderers = new List<GameObject>();
          }
          cell.CurrentLod = 0;
        }
        // Parts of one cell and level (different materials or batches) gather in one Renderers
        // list.
        cell.LodLevels[cellInfo.LodIndex].Renderers.Add(cellInfo.Root);
        grid.SetCell(cellX, cellY, cell);
      }
    }

    /// <summary>
    /// Sizes the grid from the x/z positions of the single objects and registers each of them.
    /// Example with CellSize 100: x from -250 to 130 gives offset 2 and width (int)3.8 + 1 = 4. The
    /// extremes map to cells (int)-2.5 + 2 = 0 and 1 + 2 = 3.
    /// </summary>
    private void BuildFromSingle()
    {
      Vector2 min;
      Vector2 max;
      int i;
      Transform child;
      int width;
      int height;
      min = new Vector2(float.MaxValue, float.MaxValue);
      max = new Vector2(float.MinValue, float.MinValue);
      for (i = this.singleRoot.childCount - 1; i >= 0; i--)
      {
        child = this.singleRoot.GetChild(i);
        min.x = Mathf.Min(min.x, child.position.x);
        min.y = Mathf.Min(min.y, child.position.z);
        max.x = Mathf.Max(max.x, child.position.x);
        max.y = Mathf.Max(max.y, child.position.z);
      }
      this.gridOffsetX = (int) (-min.x / this.CellSize);
      this.gridOffsetY = (int) (-min.y / this.CellSize);
      width = (int) ((max.x - min.x) / this.CellSize) + 1;
      height = (int) ((max.y - min.y) / this.CellSize) + 1;
      grid.SetWidth(width);
      grid.SetHeight(height);
      for (i = this.singleRoot.childCount - 1; i >= 0; i--)
      {
        child = this.singleRoot.GetChild(i);
        this.RegisterChildren(child);
      }
    }

    /// <summary>
    /// Returns the x/z center of a cell. With offset 2 and CellSize 100, cell 0 gives -200 + 50 =
    /// -150.
    /// </summary>
    public Vector2 CellToWorld(int cellX, int cellY)
    {
      return new Vector2((cellX - this.gridOffsetX) * CellSize + CellSize * 0.5f, (cellY - this.gridOffsetY) * CellSize + CellSize * 0.5f);
    }

    private int WorldToCellX(float worldX)
    {
      return (int) (worldX / CellSize) + this.gridOffsetX;
    }

    private int WorldToCellY(float worldY)
    {
      return (int) (worldY / CellSize) + this.gridOffsetY;
    }

    public float GetCellSize()
    {
      return this.CellSize;
    }

    /// <summary>
    /// Returns the source objects of items strictly within radius of center on the x/z plane. Only
    /// cells overlapping the circle's bounding square are visited. For cells outside the grid,
    /// GetCell logs an error and returns null, and they are skipped.
    /// </summary>
    public List<GameObject> QueryRadius(Vector2 center, float radius)
    {
      var result = new List<GameObject>();
      int minX = this.WorldToCellX(center.x - radius);
      int maxX = this.WorldToCellX(center.x + radius);
      int minY = this.WorldToCellY(center.y - radius);
      int maxY = this.WorldToCellY(center.y + radius);
      float radiusSquared = radius * radius;
      int x;
      int y;
      MergedLodGrid.GridCell cell;
      for (x = minX; x <= maxX; x++)
      {
        for (y = minY; y <= maxY; y++)
        {
          cell = grid.GetCell(x, y) as MergedLodGrid.GridCell;
          if (cell != null)
          {
            foreach (MergedLodGrid.GridItem2 item in cell.Items)
            {
              if ((center - item.Position).SqrMagnitude() < radiusSquared)
              {
                result.Add(item.SourceObject);
              }
            }
          }
        }
      }
      return result;
    }

    public Transform GetMergedRoot()
    {
      return this.mergedRoot;
    }

    /// <summary>
    /// Reads back a name written by MergeAllCells. "grid(3-4)_mat1_part0_LOD2" gives GridX 3, GridY
    /// 4, MaterialIndex 1, PartIndex 0 and LodIndex 2. The name must split into exactly four pieces
    /// on '_', and any non-numeric field returns null.
    /// </summary>
    public MergedLodGrid.CellNameInfo ParseCellName(GameObject cellObject)
    {
      var info = new MergedLodGrid.CellNameInfo();
      string[] parts = cellObject.name.Split(new char[] {'_'});
      if (parts.Length != 4)
      {
        Global.LogErrorMessage("naming does not match convention", null);
        return null;
      }
      // Strips the five characters "grid(" and the closing parenthesis.
      string coordinates = parts[0].Substring(5, parts[0].Length - 6);
      string[] coordinateParts = coordinates.Split(new char[] {'-'});
      // Drops the prefixes "mat", "part" and "LOD" (3, 4 and 3 characters).
      string materialText = parts[1].Remove(0, 3);
      string partText = parts[2].Remove(0, 4);
      string lodText = parts[3].Remove(0, 3);
      if (!Int32.TryParse(coordinateParts[0], out info.GridX))
      {
        return null;
      }
      if (!Int32.TryParse(coordinateParts[1], out info.GridY))
      {
        return null;
      }
      if (!Int32.TryParse(materialText, out info.MaterialIndex))
      {
        return null;
      }
      if (!Int32.TryParse(partText, out info.PartIndex))
      {
        return null;
      }
      if (!Int32.TryParse(lodText, out info.LodIndex))
      {
        return null;
      }
      info.Root = cellObject;
      return info;
    }

    /// <summary>
    /// Clears the grid and refills it. Finds or creates the "single" and "merged" children and
    /// strips LevelOfDetail and LODGroup from every direct child. Moves other children under merged
    /// if their name starts with "grid", otherwise under single. In edit mode, unless forceRuntime,
    /// it builds from single objects. Otherwise merged content wins when present.
    /// </summary>
    public void Rebuild(bool forceRuntime = false)
    {
      List<Transform> others;
      int i;
      Transform child;
      bool isRoot;
      LevelOfDetail lod;
      LODGroup lodGroup;
      GameObject singleObject;
      GameObject mergedObject;
      grid = new MergedLodGrid.CellGrid();
      others = new List<Transform>();
      for (i = 0; i < this.gameObject.transform.childCount; i++)
      {
        child = this.gameObject.transform.GetChild(i);
        isRoot = false;
        if (child.name.Equals("single"))
        {
          this.singleRoot = child;
          isRoot = true;
        }
        if (child.name.Equals("merged"))
        {
          this.mergedRoot = child;
          isRoot = true;
        }
        if (!isRoot)
        {
          others.Add(child);
        }
        // This also runs on the two root objects themselves.
        lod = child.gameObject.GetComponent<LevelOfDetail>();
        if (lod != null)
        {
          UnityEngine.Object.DestroyImmediate(lod);
        }
        lodGroup = child.gameObject.GetComponent<LODGroup>();
        if (lodGroup != null)
        {
          UnityEngine.Object.DestroyImmediate(lodGroup);
        }
      }
      if (this.singleRoot == null)
      {
        singleObject = new GameObject("single");
        singleObject.transform.parent = this.gameObject.transform;
        this.singleRoot = singleObject.transform;
      }
      if (this.mergedRoot == null)
      {
        mergedObject = new GameObject("merged");
        mergedObject.transform.parent = this.gameObject.transform;
        this.mergedRoot = mergedObject.transform;
      }
      // Moving is deferred to here because reparenting during the index loop would shift the child
      // list under it.
      foreach (Transform other in others)
      {
        if (other.name.StartsWith("grid"))
        {
          other.parent = this.mergedRoot;
        }
        else
        {
          other.parent = this.singleRoot;
        }
      }
      if (!Application.isPlaying && !forceRuntime)
      {
        // Only set here, so later destroys stay immediate for the life of the component.
        this.isEditing = true;
        this.BuildFromSingle();
      }
      else if (this.mergedRoot.childCount > 0)
      {
        this.BuildFromMerged();
      }
      else
      {
        this.BuildFromSingle();
      }
    }

    /// <summary>
    /// Uses DestroyImmediate so childCount drops on each pass. A deferred Destroy would leave the
    /// child in place and the loop would not end.
    /// </summary>
    public void ClearMerged()
    {
      while (this.mergedRoot.childCount > 0)
      {
        UnityEngine.Object.DestroyImmediate(this.mergedRoot.GetChild(0).gameObject);
      }
    }

    private void ClearSingle()
    {
      while (this.singleRoot.childCount > 0)
      {
        while (this.singleRoot.GetChild(0).childCount > 0)
        {
          UnityEngine.Object.DestroyImmediate(this.singleRoot.GetChild(0).GetChild(0).gameObject);
        }
      }
    }

    /// <summary>
    /// Picks LOD 0, 1 or 2 for each cell from the squared distance between viewPosition and the
    /// cell center, and applies changes. Example: near 300, far 800 and CellSize 100 give
    /// thresholds 350² = 122500 and 850² = 722500. A cell 400 away (160000) gets level 1.
    /// </summary>
    private void UpdateLods(UnityEngine.Vector2 viewPosition, UnityEngine.Vector2 viewDirection, bool force = false)
    {
      float nearSquared = this.LodNearDistance + this.GetCellSize() * 0.5f;
      float farSquared = this.LodFarDistance + this.GetCellSize() * 0.5f;
      nearSquared *= nearSquared;
      farSquared *= farSquared;
      int x;
      int y;
      MergedLodGrid.GridCell cell;
      Vector2 cellCenter;
      float distanceSquared;
      int lodIndex;
      float facing;
      for (x = 0; x < grid.GetWidth(); x++)
      {
        for (y = 0; y < grid.GetHeight(); y++)
        {
          cell = grid.GetCell(x, y) as MergedLodGrid.GridCell;
          if (cell == null)
          {
            continue;
          }
          cellCenter = this.CellToWorld(x, y);
          distanceSquared = (viewPosition - cellCenter).SqrMagnitude();
          lodIndex = 0;
          if (distanceSquared > nearSquared)
          {
            lodIndex = distanceSquared > farSquared ? 2 : 1;
          }
          // Single-level cells use 0 within the far range and 1 beyond it, and ApplyLod hides all
          // renderers at 1.
          if (cell.LodLevels != null && cell.LodLevels.Length == 1)
          {
            lodIndex = distanceSquared > farSquared ? 1 : 0;
          }
          // For a unit-length viewDirection this is the distance along the view. Cells more than
          // 1.5 cells behind the viewer get level 2.
          facing = Vector2.Dot(viewDirection, cellCenter - viewPosition);
          if (facing < -this.CellSize * 1.5)
          {
            lodIndex = 2;
          }
          // force reapplies even unchanged levels, for example after SetSingleVisible.
          if (cell.CurrentLod != lodIndex || force)
          {
            cell.CurrentLod = lodIndex;
            this.ApplyLod(cell, lodIndex);
          }
        }
      }
    }

    public MergedLodGrid()
    {
    }

    /// <summary>
    /// A cell may hold merged LodLevels (from MergeAllCells or BuildFromMerged), single Items (from
    /// RegisterChildren), or both. CurrentLod is the level last applied.
    /// </summary>
    public class GridCell
    {
      public MergedLodGrid.LodLevel[] LodLevels;
      public int CurrentLod;
      public List<MergedLodGrid.GridItem2> Items = new List<MergedLodGrid.GridItem2>();

      public GridCell()
      {
      }
    }

    /// <summary>
    /// Fields parsed from a merged part's name by ParseCellName; Root is that part.
    /// </summary>
    public class CellNameInfo
    {
      public GameObject Root;
      public int LodIndex;
      public int MaterialIndex;
      public int PartIndex;
      public int GridX;
      public int GridY;

      public CellNameInfo()
      {
      }
    }

    /// <summary>
    /// One registered object: LodObjects is indexed by LOD digit and may contain nulls, and
    /// Position is its x/z position.
    /// </summary>
    public struct GridItem2
    {
      public GameObject[] LodObjects;
      public GameObject SourceObject;
      public Vector2 Position;
    }

    /// <summary>
    /// The objects to toggle together for one LOD level of a cell.
    /// </summary>
    public struct LodLevel
    {
      public List<GameObject> Renderers;
    }

    /// <summary>
    /// Column-major storage, cells[x][y]. Every column holds exactly height entries, and null marks
    /// an empty cell.
    /// </summary>
    public class CellGrid
    {
      private List<List<object>> cells;
      private int height;
      private int width;

      public CellGrid()
      {
        this.cells = new List<List<object>>();
        this.width = 0;
        this.height = 0;
      }

      /// <summary>
      /// Negative widths are ignored. Growing appends columns filled with nulls to the current
      /// height, and shrinking drops the highest columns.
      /// </summary>
      public void SetWidth(int newWidth)
      {
        int x;
        if (newWidth < 0)
        {
          return;
        }
        if (newWidth > this.width)
        {
          this.cells.Capacity = newWidth;
          for (x = this.width; x < newWidth; x++)
          {
            this.cells.Add(new List<object>());
            this.cells[x].Capacity = this.height;
            for (int y = 0; y < this.height; y++)
            {
              this.cells[x].Add(null);
            }
          }
        }
        else if (newWidth < this.width)
        {
          this.cells.RemoveRange(newWidth, this.width - newWidth);
        }
        this.width = newWidth;
      }

      /// <summary>
      /// Negative heights are ignored. Every column is padded with nulls or cut to the new height.
      /// </summary>
      public void SetHeight(int newHeight)
      {
        int x;
        if (newHeight < 0)
        {
          return;
        }
        if (newHeight > this.height)
        {
          for (x = 0; x < this.width; x++)
          {
            this.cells[x].Capacity = newHeight;
            for (int y = this.height; y < newHeight; y++)
            {
              this.cells[x].Add(null);
            }
          }
        }
        else if (newHeight < this.height)
        {
          for (x = 0; x < this.width; x++)
          {
            this.cells[x].RemoveRange(newHeight, this.height - newHeight);
          }
        }
        this.height = newHeight;
      }

      public int GetWidth()
      {
        return this.width;
      }

      public int GetHeight()
      {
        return this.height;
      }

      /// <summary>
      /// Moves contents toward higher indices for positive shifts and clears the vacated low cells.
      /// Example: column values [A, B, C] shifted by 1 in x become [null, A, B], and C is lost.
      /// With negative shifts the vacated high cells keep their previous values.
      /// </summary>
      public void Shift(int shiftX, int shiftY)
      {
        int y;
        int x;
        for (y = 0; y < this.height; y++)
        {
          if (shiftX > 0)
          {
            for (x = this.width - 1; x >= shiftX; x--)
            {
              this.cells[x][y] = this.cells[x - shiftX][y];
            }
            for (x = 0; x < shiftX && x < this.width; x++)
            {
              this.cells[x][y] = null;
            }
          }
          else if (shiftX < 0)
          {
            for (x = 0; x < this.width + shiftX; x++)
            {
              this.cells[x][y] = this.cells[x - shiftX][y];
            }
          }
        }
        for (x = 0; x < this.width; x++)
        {
          if (shiftY > 0)
          {
            for (y = this.height - 1; y >= shiftY; y--)
            {
              this.cells[x][y] = this.cells[x][y - shiftY];
            }
            for (y = 0; y < shiftY && y < this.height; y++)
            {
              this.cells[x][y] = null;
            }
          }
          else if (shiftY < 0)
          {
            for (y = 0; y < this.height + shiftY; y++)
            {
              this.cells[x][y] = this.cells[x][y - shiftY];
            }
          }
        }
      }

      /// <summary>
      /// Out-of-range coordinates log an error and return null rather than throwing.
      /// </summary>
      public object GetCell(int x, int y)
      {
        if (x >= 0 && y >= 0 && x < this.width && y < this.height)
        {
          return this.cells[x][y];
        }
        Global.LogErrorMessage("Grid.Get() coordinates " + x + "/" + y + "out of bounds", null);
        return null;
      }

      public void SetCell(int x, int y, object value)
      {
        if (x >= 0 && y >= 0 && x < this.width && y < this.height)
        {
          this.cells[x][y] = value;
        }
        else
        {
          Global.LogErrorMessage("Grid.Set coordinates out of bounds", null);
        }
      }
    }
  }
}
