using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Globals;

/// <summary>
/// This ScriptableObject defines an administrable set of Ad Editions / Textures / Campaign Ids / Etc.
/// </summary>
public class AdGroup : ScriptableObject
{
    /// <summary>
    /// The id in the database
    /// </summary>
    public int Id = -1;

    /// <summary>
    /// Debug name for the ad group.
    /// </summary>
    public string Name;

    /// <summary>
    /// The uv0 coordinate for the texture.
    /// </summary>
    public UnityEngine.Vector2 AdrectUv0 = new Vector2(0f, 0f);

    /// <summary>
    /// The uv1 coordinate for the texture.
    /// </summary>
    public UnityEngine.Vector2 AdrectUv1 = new Vector2(1f, 1f);

    /// <summary>
    /// If true, this adgroup is created at runtime and thus can be removed.
    /// Typically random ads from provider should pass false (or backlog).
    /// Typically timely ads should pass true.
    /// </summary>
    public bool Removeable;

    /// <summary>
    /// The editions that should be of this textures.
    /// The order of of each element should correspond to textures.
    /// </summary>
    public List<string> Editions = new List<string>();

    /// <summary>
    /// The editions that should be of this textures.
    /// The order of of each element should correspond to Editions.
    /// </summary>
    public List<string> Textures = new List<string>();

    /// <summary>
    /// This is a count of the total who point to this.
    /// </summary>
    public int AdRefCount
    {
        get;
        set;
    }

    /// <summary>
    /// The Banner that this defines / came fromm.
    /// 0 == default / debug banner
    /// </summary>
    public int BannerId
    {
        get;
        set;
    }

    /// <summary>
    /// Adds another edition/texture pair
    /// </summary>
    /// <param name="edition"></param>
    public void AddEdition( string edition )
    {
        // Editions and Textures are parallel lists, so index i of one belongs to index i of the
        // other. If their counts differ, the call logs and leaves both lists unchanged.
        if (Editions.Count != Textures.Count)
        {
            Global.LogErrorMessage("Ad Group '" + name + "' Editions and Textures do not match.", null);
            return;
        }

        Editions.Add(edition);
        // The new edition starts with an empty texture so both lists stay the same length.
        Textures.Add(string.Empty);
    }

    /// <summary>
    /// Removes an edition/texture pair
    /// </summary>
    /// <param name="edition"></param>
    public void RemoveEdition(string edition)
    {
        if (Editions.Count != Textures.Count)
        {
            Global.LogErrorMessage("Ad Group '" + name + "' Editions and Textures do not match.", null);
            return;
        }

        int target = -1;

        for (int i = 0; i < Editions.Count; ++i )
        {
            if (Editions[i] == edition)
            {
                target = i;
                break;
            }
        }

        // Only the first matching edition is removed. If nothing matches, target stays -1 and both
        // lists are left as they were.
        if (target >= 0 && target < Editions.Count)
        {
            Editions.RemoveAt(target);
            Textures.RemoveAt(target);
        }
    }

    /// <summary>
    /// Sorts such that the two are sorted by the Edition
    /// </summary>
    public void SortEditions()
    {
        if (Editions.Count != Textures.Count)
        {
            Global.LogErrorMessage("Ad Group '" + name + "' Editions and Textures do not match.", null);
            return;
        }

        Dictionary<string,string> definitions = new Dictionary<string, string>();
        for (int i=0; i < Editions.Count; ++i)
        {
            // Editions must be unique here: a repeated edition makes Dictionary.Add throw, before
            // either list has been reordered.
            definitions.Add(Editions[i], Textures[i]);
        }

        definitions = definitions.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);

        int j = 0;
        // Both lists are rewritten in place at the same index, so each edition keeps its texture
        // after sorting.
        foreach (KeyValuePair<string, string> current in definitions)
        {
            Editions[j] = current.Key;
            Textures[j] = current.Value;
            ++j;
        }
    }
}
