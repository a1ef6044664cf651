/*
 * On Awake, records the resource path of the scene the asset bundle manager is currently
 * importing, and the object's slash-separated hierarchy path such as "Root/Child/Leaf".
 */
using System.Runtime.CompilerServices;
using App.Globals;
using AssetStreaming;
using LightmapTransfer;
using UnityEngine;

public class PlaymodePersistScript : MonoBehaviour
{
  public string ObjectIdentifier;
  public string ScenePath;

  public void Awake()
  {
    var scene = ServiceLocator.Get<AssetBundleManager>().CurrentSceneImport;
    if (scene == null)
    {
      Global.LogErrorMessage("AssetBundleManager.CurrentlyLoadedScene is NULL", null);
      return;
    }
    ScenePath = scene.ResourcePath;
    Transform t = transform;
    string identifier = t.name;
    // The path is built by walking up to the root and prefixing each parent's name.
    while (t.parent != null)
    {
      t = t.parent;
      identifier = t.name + "/" + identifier;
    }
    ObjectIdentifier = identifier;
  }
}
