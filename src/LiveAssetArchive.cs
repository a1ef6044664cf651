using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Files delivered after the build (live assets): asset paths and their bytes, at the same index.
/// </summary>
[ProtoContract]
public class LiveAssetArchive
{
	[ProtoMember(1)]
	public List<string> Names = new List<string>();

	[ProtoMember(2)]
	public List<byte[]> Contents = new List<byte[]>();

	/// <summary>
	/// Returns the bytes stored under the path, or null.
	/// </summary>
	public byte[] Find(string path)
	{
		if (Names == null || Contents == null)
		{
			return null;
		}
		int index = Names.IndexOf(path);
		if (index < 0 || index >= Contents.Count)
		{
			return null;
		}
		return Contents[index];
	}
}
