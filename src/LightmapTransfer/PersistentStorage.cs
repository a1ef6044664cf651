/*
 * Keeps string values by key as ASCII files under Global.DataPath and, outside the editor, mirrors
 * them in PlayerPrefs. Read tries the file first and uses PlayerPrefs only when the file read
 * returns null.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Globals;
using UnityEngine;

namespace LightmapTransfer
{
	public class PersistentStorage : StorageBackend
	{
		public PersistentStorage ()
		{
		}
		
		override public void Delete (string k)
		{		
		    // Overwrites the file with zero bytes rather than removing it, and leaves any
		    // PlayerPrefs copy as it is.
		    Global.WriteFile2(GetFilePath(k), (new ASCIIEncoding()).GetBytes(string.Empty));
		}
		
		override public string Read (string k)
		{
			var v = new FileInfo(GetFilePath(k));
			var value = Global.ReadAllBytes(v);
			if (value != null) 
				return (new ASCIIEncoding()).GetString(value);
			
			// Write only fills PlayerPrefs outside the editor, so the editor has no copy to fall
			// back on.
			if (Application.isEditor) 
				return null;
			
			if (!PlayerPrefs.HasKey(k)) 
				return null;
				
			return PlayerPrefs.GetString(k);
		}
		
		override public void Write (string k, string l)
		{			
			var value = (new ASCIIEncoding()).GetBytes(l);
			Global.WriteFile2(GetFilePath(k), value);
			
			if (!Application.isEditor) 
			    PlayerPrefs.SetString(k, l);
		}
		
		public string GetFilePath (string k)
		{
			// The key is appended as is, so a key containing "/" points into a subfolder.
			return Global.DataPath + "/" + k;
		}
	}
	
	public class StorageStub
	{
		public StorageStub ()
		{
		}
	}
}
