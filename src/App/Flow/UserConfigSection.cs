/*
 * Binds a profile store to the XmlUserConfig section type.
 */
using Geometry;
using Magic.Game.Common.User;

namespace App.Flow
{
	public class UserConfigSection : ProfileStore<XmlUserConfig>
	{
	}
}
