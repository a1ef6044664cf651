/*
 * An empty MonoBehaviour; ExecuteInEditMode makes Unity call it in the editor too.
 */
namespace LightmapTransfer
{
  using System.Runtime.CompilerServices;
  using UnityEngine;

  [ExecuteInEditMode]
  public class EditModeHook : MonoBehaviour
  {
    public void Awake()
    {
    }

    public EditModeHook()
    {
    }
  }
}
