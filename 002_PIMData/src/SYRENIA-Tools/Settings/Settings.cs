/*
 * Persists the application settings under the user's local application data folder and exposes
 * them as observable properties. LoadSettings and SaveSettings read and write the whole object as
 * one XML file with XmlSerializer. ToolSettings, GeneralSettings and MerkmalZuweisungen are
 * created lazily whenever their field is null, so their getters never return null. ConnectionPoint
 * is not serialized. It is resolved from ServerEndpointName on first access and cached until that
 * name changes. Clone builds the copy from the nested objects' own Clone methods.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Core.UI;
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Data;

[Serializable()]
public class Settings : NotifyBase, ICloneable<Settings>
{
    /// <summary>
    /// The MERKMALTYPE values listed as supported, seven in all.
    /// </summary>
    public static readonly MERKMALTYPE[] SupportedMMTypes = [
             MERKMALTYPE.Alphanummerisch,
             MERKMALTYPE.Strings,
             MERKMALTYPE.Zahl,
             MERKMALTYPE.Ja_Nein,
             MERKMALTYPE._3_wertiger_Schalter,
             MERKMALTYPE.Liste,
             MERKMALTYPE.LongNummerisch
         ];
    public static readonly string SettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrileTia", "SYRENIA");
    public static readonly string SettingsFile = Path.Combine(SettingsDir, "settings.xml");
    /// <summary>
    /// Returns null both when the file does not exist and when opening or deserializing fails.
    /// Callers cannot tell these cases apart and must supply their own defaults.
    /// </summary>
    public static Settings LoadSettings()
    {
        try
        {
            if(!File.Exists(SettingsFile)) return null;
            using (FileStream fs = File.OpenRead(SettingsFile))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                return xs.Deserialize(fs) as Settings;
            }
        }
        catch(Exception ex)
        {
            return null;
        }
    }

    private PimToolsSettings _ToolSettings;
    public PimToolsSettings ToolSettings
    {
        get => _ToolSettings ?? (_ToolSettings = new PimToolsSettings());
        set
        {
            _ToolSettings = value;
            RaisePropertyChanged();
        }
    }

    private int _DBConnectionCount;
    public int DBConnectionCount
    {
        // Values below 1 are clamped to 1 on read and written back to the field, so 0 or -3 read
        // as 1. The clamped value is what gets serialized and cloned.
        get =>  1 > _DBConnectionCount ? (_DBConnectionCount = 1) : _DBConnectionCount;
        set
        {
            _DBConnectionCount = value;
            RaisePropertyChanged();
        }
    }

    private GeneralSettings _GeneralSettings;
    public GeneralSettings GeneralSettings
    {
        get
        {
            if(_GeneralSettings == null) _GeneralSettings = new GeneralSettings();
            return _GeneralSettings;
        }
        set
        {
            _GeneralSettings = value;
            RaisePropertyChanged();
        }
    }

    private PimServerConnectionpoints _PimServerConnectionpoints;
    [XmlIgnore]
    public PimServerConnectionpoints ConnectionPoint
    {
        // Looks up the endpoint named by ServerEndpointName and falls back to the one named
        // DefaultName. A found endpoint is cached. If both lookups return null, null is stored and
        // the lookup runs again on the next access.
        get => _PimServerConnectionpoints ?? (_PimServerConnectionpoints = PimServerConnectionpoints.Endpoints.FindItem(i => i.Name == ServerEndpointName) ?? PimServerConnectionpoints.Endpoints.FindItem(i => i.Name == PimServerConnectionpoints.DefaultName));
        private set
        {
            _PimServerConnectionpoints = value;
            RaisePropertyChanged();
        }
    }


    private string _ServerEndpointName;
    public string ServerEndpointName
    {
        // A blank stored name is replaced by BuildConfigBasedDefaultName and kept in the field.
        get => string.IsNullOrWhiteSpace(_ServerEndpointName) ? _ServerEndpointName = PimServerConnectionpoints.BuildConfigBasedDefaultName : _ServerEndpointName;
        set
        {
            _ServerEndpointName = value;
            RaisePropertyChanged();
            // Clearing the cache forces the next ConnectionPoint read to resolve the new name.
            ConnectionPoint = null;
        }
    }

    private ObservableCollection<MerkmalZuweisung> _MerkmalZuweisungen;
    public ObservableCollection<MerkmalZuweisung> MerkmalZuweisungen
    {
        get => _MerkmalZuweisungen ?? (_MerkmalZuweisungen = []);
        set
        {
            _MerkmalZuweisungen = value;
            RaisePropertyChanged();
        }
    }

    readonly object getZuweisungLock = new object();
    /// <summary>
    /// Returns null when no entry has the given TypeID. Unlike the MERKMALTYPE overload, it never
    /// adds an entry.
    /// </summary>
    public MerkmalZuweisung GetMerkmalZuweisung(long mmTypeID)
    {
        lock(getZuweisungLock)
        {
            foreach(var item in MerkmalZuweisungen)
                if(item.TypeID == mmTypeID) return item;
            return null;
        }
    }
    public MerkmalZuweisung GetMerkmalZuweisung(MERKMALTYPE type)
    {
        lock(getZuweisungLock)
        {
            foreach(var item in MerkmalZuweisungen)
                if(item.Type == type) return item;
            MerkmalZuweisung zuweisung = new MerkmalZuweisung { Type = type };
            // The loop above read the property, which creates the collection if needed, so the
            // backing field is not null here. Adding under the lock keeps two callers of this
            // method with the same type from both adding an entry.
            _MerkmalZuweisungen.Add(zuweisung);
            return zuweisung;
        }
    }
    public bool SaveSettings()
    {
        try
        {
            if(!Directory.Exists(SettingsDir))  Directory.CreateDirectory(SettingsDir);
            // FileMode.Create truncates an existing file. Any failure, including when creating the
            // directory, is reported as false rather than thrown.
            using(FileStream fs = File.Open(SettingsFile, FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                xs.Serialize(fs, this);
            }
            return true;
        }
        catch(Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// ConnectionPoint is not copied; the clone resolves it from the copied ServerEndpointName on
    /// first access.
    /// </summary>
    public Settings Clone()
    {
        return new Settings
        {
            DBConnectionCount = this.DBConnectionCount,
            GeneralSettings = this.GeneralSettings.Clone(),
            MerkmalZuweisungen = new ObservableCollection<MerkmalZuweisung>(MerkmalZuweisungen.Select(i => i.Clone())),
            ServerEndpointName = this.ServerEndpointName,
            ToolSettings = this.ToolSettings.Clone()
        };
    }

    object ICloneable.Clone()
    {
        return this.Clone();
    }
}
