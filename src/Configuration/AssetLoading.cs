/*
 * Defines DataSource readers that fetch raw bytes or text for one path from four places: an
 * in-memory array, the file system, a tracked asset bundle, or Unity Resources. Each reader stores
 * its path in Location and signals failure by returning null. It writes an error log only when
 * ReportErrors is true. The same file also holds a path-only load request, a platform-list
 * attribute and a base exception type.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Configuration {

  public class LoadRequestBase {
    public string Location;
  }

  public class LoadRequest<T> : LoadRequestBase {
    public LoadRequest ( string fullPath ) {
      this.Location = fullPath;
    }
  }

  public class MemoryDataSource : DataSource {
    private byte[] bytes;

    public MemoryDataSource ( string fullPath, byte[] bytes, bool logOnException ) : base ( fullPath, logOnException ) {
      this.bytes = bytes;
    }

    /// <summary>
    /// Returns the array passed to the constructor as is.
    /// </summary>
    public override byte[] ReadBytes () {
      return this.bytes;
    }

    /// <summary>
    /// Decodes the stored bytes as UTF-8.
    /// </summary>
    public override string ReadText () {
      return Encoding.UTF8.GetString ( this.bytes );
    }
  }
   

  public class FileDataSource : DataSource {
    public FileDataSource ( string fullPath, bool logOnException ) : base ( fullPath, logOnException ) {
    }

    public override byte[] ReadBytes () {
      byte[] array = App.Globals.Global.ReadAllBytes ( new FileInfo ( this.Location ) );
      // A null result is the only failure signal checked here, and it is logged only when
      // ReportErrors is set.
      if (array == null && this.ReportErrors) {
        App.Globals.Global.LogErrorMessage ( "failed to read file '" + this.Location + "'", null );
      }
      return array;
    }

    public override string ReadText () {
      try {
        // FileShare.ReadWrite lets the read succeed while another handle has the file open for
        // writing.
        using (FileStream fileStream = File.Open ( this.Location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite )) {
          using (StreamReader streamReader = new StreamReader ( fileStream )) {
            return streamReader.ReadToEnd ( );
          }
        }
      } catch (Exception ex) {
        if (this.ReportErrors) {
          // Logs the inner exception when one exists, otherwise the caught one, then falls through
          // to return null.
          App.Globals.Global.LogErrorException ( "Failed to load " + this.Location, ex.InnerException ?? ex, null );
        }
      }
      return null;
    }
  }

  public class AssetBundleDataSource : DataSource {
    /// <summary>
    /// Bundle handle handed to the asset bundle manager together with Location on every load.
    /// </summary>
    private App.Globals.AdSlotHost owner;

    public AssetBundleDataSource ( string fullPath, bool logOnException, App.Globals.AdSlotHost bundleName ) : base ( fullPath, logOnException ) {
      this.owner = bundleName;
    }

    public override byte[] ReadBytes () {
      TextAsset textAsset = this.LoadTextAsset ( );
      if (textAsset == null) {
        return null;
      }
      return textAsset.bytes;
    }

    public override string ReadText () {
      TextAsset textAsset = this.LoadTextAsset ( );
      if (textAsset == null) {
        return null;
      }
      return textAsset.text;
    }

    private TextAsset LoadTextAsset () {
      // A loaded asset that is not a TextAsset becomes null through the as cast and is treated as
      // a failure.
      TextAsset textAsset = AssetStreaming.AssetBundleManager.LoadTrackedAsset ( this.owner, this.Location ) as TextAsset;
      if (textAsset == null) {
        if (this.ReportErrors) {
          App.Globals.Global.LogErrorMessage ( "AssetBundleManager failed to load '" + this.Location + "'", null );
          return null;
        }
      }
      return textAsset;
    }
  }

  public class ResourcesDataSource : DataSource {
    public ResourcesDataSource ( string fullPath, bool logOnException ) : base ( fullPath, logOnException ) {
    }

    public override byte[] ReadBytes () {
      TextAsset textAsset = this.LoadTextAsset ( );
      if (textAsset == null) {
        return null;
      }
      return textAsset.bytes;
    }

    public override string ReadText () {
      TextAsset textAsset = this.LoadTextAsset ( );
      if (textAsset == null) {
        return null;
      }
      return textAsset.text;
    }

    private TextAsset LoadTextAsset () {
      // Resources.Load expects a path relative to a Resources folder, so a location without this
      // prefix cannot be mapped and yields null.
      if (!this.Location.StartsWith ( "Assets/Resources/" )) {
        if (this.ReportErrors) {
          App.Globals.Global.LogErrorMessage ( "can not load '" + this.Location + "' from Resources, path does not start with 'Assets/Resources/'", null );
        }
        return null;
      }
      string text = this.Location.Substring ( "Assets/Resources/".Length );
      // Drops everything from the last dot, so 'Assets/Resources/Config/items.json' becomes
      // 'Config/items'. A dot at index 0 is kept because the check requires num > 0.
      int num = text.LastIndexOf ( '.' );
      if (num > 0) {
        text = text.Remove ( num );
      }
      return Resources.Load ( text ) as TextAsset;
    }
  }

  public abstract class DataSource {
    public string Location;

    protected DataSource ( string fullPath, bool logOnException ) {
      this.Location = fullPath;
      this.ReportErrors = logOnException;
    }

    public abstract byte[] ReadBytes ();

    public abstract string ReadText ();

    /// <summary>
    /// Defaults to true, but the constructor always overwrites it with logOnException.
    /// </summary>
    public bool ReportErrors = true;
  }

  public class PlatformAttribute : System.Attribute {
    public MagicPlatform[] Platforms;

    public PlatformAttribute ( params MagicPlatform[] platforms ) {
      this.Platforms = platforms;
    }
  }

  public class DecalException : System.Exception {
    /// <summary>
    /// The constructors are protected, so only derived exception types can be instantiated.
    /// </summary>
    protected DecalException ( string message ) : base ( message ) {
    }
    protected DecalException ( string message, System.Exception inner ) : base ( message, inner ) {
    }
  }
}
