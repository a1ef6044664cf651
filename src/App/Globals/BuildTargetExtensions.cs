/*
 * Extension method that reports whether a MagicBuildTarget array holds a given target by scanning
 * it linearly with ==, returning false when nothing matches.
 */
using UnityEngine;

namespace App.Globals {
  public static class BuildTargetExtensions {
    public static bool ContainsTarget (this MagicBuildTarget[] targets, MagicBuildTarget target) {
      foreach (MagicBuildTarget magicBuildTarget in targets) {
        if (magicBuildTarget == target) {
          return true;
        }
      }
      return false;
    }
  }
}
