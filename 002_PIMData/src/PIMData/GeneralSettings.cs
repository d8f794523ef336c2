/*
 * Holds general settings as a serializable, change-notifying object. Each setter stores its value
 * and raises a property-changed notification for that property, even when the value is unchanged.
 * Clone builds a new instance through those same setters.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;

namespace de.BrileTia.PIM.Data
{
  [System.Serializable]
  public class GeneralSettings : NotifyBase, ICloneable<GeneralSettings>
  {
    private bool _BetaUpdates;
    private long? _DefaultLandID;
    private bool _EanableSeriasFeature;
    /// <summary>
    /// Defaults to true, so new instances show the database info unless it is switched off.
    /// </summary>
    private bool _ShowDBInfoOnStartup = true;
    private string _UILanguage;

    public bool BetaUpdates
    {
      get => _BetaUpdates;
      set
      {
        _BetaUpdates = value;
        RaisePropertyChanged(nameof(BetaUpdates));
      }
    }

    public long? DefaultLandID
    {
      get => _DefaultLandID;
      set
      {
        _DefaultLandID = value;
        RaisePropertyChanged(nameof(DefaultLandID) );
      }
    }

    public bool EanableSeriasFeature
    {
      get => _EanableSeriasFeature;
      set
      {
        _EanableSeriasFeature = value;
        RaisePropertyChanged(nameof(EanableSeriasFeature));
      }
    }

    public bool ShowDBInfoOnStartup
    {
      get => _ShowDBInfoOnStartup;
      set {
        _ShowDBInfoOnStartup = value;
        RaisePropertyChanged(nameof(ShowDBInfoOnStartup));
      }
    }

    public string UILanguage
    {
      get {
        if (string.IsNullOrEmpty( _UILanguage) )
        {
          // The first read of an empty language fills it from the current thread's culture, e.g.
          // "de" under a German culture. The value is kept without raising a notification, so
          // later culture changes no longer affect it.
          _UILanguage = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
        }
        return _UILanguage;
      }
      set {
        _UILanguage = value;
        RaisePropertyChanged(nameof(UILanguage));
      }
    }

    public GeneralSettings Clone()
    {
      // Reading UILanguage here fills it first if empty, so the clone always carries a concrete
      // language.
      return new GeneralSettings
      {
        BetaUpdates = BetaUpdates,
        DefaultLandID = DefaultLandID,
        EanableSeriasFeature = EanableSeriasFeature,
        ShowDBInfoOnStartup = ShowDBInfoOnStartup,
        UILanguage = UILanguage,
      };
    }
    System.Object System.ICloneable.Clone() => Clone();
  }
}
