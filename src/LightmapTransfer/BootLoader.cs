/*
 * On its first Update, initializes the root GameMessage and localization, removes any other
 * GameMessage objects, then loads the start scene and destroys itself.
 */
namespace LightmapTransfer
{
  using App.Globals;
  using Configuration;
  using UnityEngine;

  public class BootLoader : AdSlotHost
  {
    public void Update()
    {
      GameMessage.GetRootNode().Initialize();
      Localization.Unserialize();
      foreach (GameMessage message in FindObjectsOfType(typeof(GameMessage)))
      {
        if (message != GameMessage.GetRootNode())
        {
          DestroyImmediate(message.gameObject);
        }
      }
      DontDestroyOnLoad(this);
      // The editor loads "Init"; builds load "Init__PRECACHED__" instead.
      if (Application.isEditor)
      {
        Application.LoadLevel("Init");
      }
      else
      {
        Application.LoadLevel("Init__PRECACHED__");
      }
      Destroy(this.gameObject);
    }
  }
}
