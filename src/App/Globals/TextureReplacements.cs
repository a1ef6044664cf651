using Configuration;
using LightmapTransfer;

namespace App.Globals
{
	/// <summary>
	/// Resolves the textures that an edition replaces by its own (the AppSectionReplacements groups of that edition).
	/// </summary>
	public class TextureReplacements : ServiceLocator
	{
		/// <summary>
		/// The id of the edition whose replacements apply.
		/// </summary>
		public string Edition;

		/// <summary>
		/// Returns the path of the texture that stands for the given one in the current edition, else the given path.
		/// </summary>
		public string Resolve(string texturePath)
		{
			if (string.IsNullOrEmpty(Edition) || !AppConfig.IsLoaded() || !AppConfig.HasSection<XmlAppSectionReplacements>())
			{
				return texturePath;
			}
			XmlAppSectionReplacements replacements = AppConfig.GetSection<XmlAppSectionReplacements>();
			if (replacements.Groups == null)
			{
				return texturePath;
			}
			foreach (XmlAppReplacementGroup group in replacements.Groups)
			{
				if (group.Edition != Edition || group.Textures == null)
				{
					continue;
				}
				foreach (XmlAppReplacementTexture texture in group.Textures)
				{
					if (texture.Id == texturePath && !string.IsNullOrEmpty(texture.NewId))
					{
						return texture.NewId;
					}
				}
			}
			return texturePath;
		}
	}
}
