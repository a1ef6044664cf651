/*
 * Selects a texture by id, loading it from an asset bundle on first use and caching it back into
 * TexturePath. TextureId and TexturePath are parallel lists. TextureAssetPath needs a path at each
 * index whose texture is still unloaded.
 */
using App.Globals;
using AssetStreaming;
using System.Collections.Generic;
using UnityEngine;

namespace ClientFeatures
{
	public class TextureSwitcher : AdSlotHost
	{
		public Texture2D Texture;
		public List<string> TextureAssetPath = new List<string>();
		public List<string> TextureId = new List<string>();
		public List<Texture2D> TexturePath = new List<Texture2D>();
		
		public bool SwitchToTextureById(string textureId)
		{
			if (this.TextureId.Count != this.TexturePath.Count)
			{
				Global.LogErrorMessage("TextureSwitchAndLoad: TextureId.Count != TexturePath.Count", null);
				return false;
			}
			for (int i = 0; i < this.TextureId.Count; i++)
			{
				// If ids repeat, the first match wins.
				if (this.TextureId[i] == textureId)
				{
					return this.LoadTexture(i);
				}
			}
			Global.LogErrorMessage("TextureSwitchAndLoad: TextureId: " + textureId + " not found.", null);
			return false;
		}
		
		private bool LoadTexture(int index)
		{
			if (this.TexturePath[index] == null)
			{
				this.TexturePath[index] = (AssetBundleManager.LoadTrackedAsset(this, this.TextureAssetPath[index]) as Texture2D);
			}
			this.Texture = this.TexturePath[index];
			return true;
		}
	}
}
