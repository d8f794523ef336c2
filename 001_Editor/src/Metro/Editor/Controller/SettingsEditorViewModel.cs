/*
 * Backs a settings editor whose bindable properties read from and write into a Data.Settings
 * object. The default country and each Merkmal assignment's type are stored as IDs in the
 * settings. Matching display objects are loaded lazily on a background task and pushed back
 * through setters that raise PropertyChanged. Relay commands open selection dialogs or clear an
 * ID, and each updates the settings value and the displayed object together. The UI language list
 * is built once by scanning the assembly's resource dictionaries for "Strings_" paths.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Resources;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    internal class SettingsEditorViewModel : Core.UI.NotifyBase
    {
        private Core.UI.RelayICommand _ClearDefaultLanguageCommand;
        private List<UILanguage> _Langs;
        private List<MerkmalResolverHelper> _MerkmalZuweisungen;
        private Core.UI.RelayICommand _SelectDefaultLanguageCommand;
        private Land _SelectedDefaultLand;

        public SettingsEditorViewModel(Data.Settings s)
        {
            Settings = s;
            // The connection state is read only once, at construction, so later connection changes
            // are not reflected in this property.
            HasValidConnection = ConnectionHandler.CurrentIsValid;
        }

        public ICommand ClearDefaultLanguageCommand
        {
            get
            {
                if (_ClearDefaultLanguageCommand == null)
                {
                    // The command can run only while a default country ID is set. Clearing the
                    // displayed country to null is stable, because the getter does not reload
                    // while the ID is null.
                    _ClearDefaultLanguageCommand = new Core.UI.RelayICommand(p => Settings.GeneralSettings.DefaultLandID != null, p =>
                   {
                       Settings.GeneralSettings.DefaultLandID = null;
                       SelectedDefaultLand = null;
                   }
                    );
                }
                return _ClearDefaultLanguageCommand;
            }
        }

        public bool HasValidConnection { get; }
        public List<UILanguage> Langs
        {
            get
            {
                if (_Langs == null)
                {
                    _Langs = new List<UILanguage>();
                    // The callback fills _Langs as a side effect for each matching resource path,
                    // and it returns false on every path.
                    ResourceHelper.FindDictionary(typeof(SettingsEditorViewModel).Assembly, (resource, path) =>
                   {
                       int indexStrings = path.IndexOf("Strings_", System.StringComparison.OrdinalIgnoreCase);
                       if (indexStrings < 0)
                       {
                           return false;
                       }
                       // The 8 skips the length of "Strings_". For a path ending
                       // "Strings_de-DE.xaml", this yields "de-DE.xaml", and the dot cut below
                       // leaves "de-DE". A path without a dot after the marker is skipped.
                       string culture = path.Substring(indexStrings + 8);
                       indexStrings = culture.IndexOf(".");
                       if (indexStrings < 0)
                       {
                           return false;
                       }
                       culture = culture.Substring(0, indexStrings);
                       _Langs.Add(new UILanguage(culture));
                       return false;
                   });
                }
                return _Langs;
            }
        }

        public List<MerkmalResolverHelper> MerkmalZuweisungen
        {
            get
            {
                if (_MerkmalZuweisungen == null)
                {
                    _MerkmalZuweisungen = new List<MerkmalResolverHelper>();
                    // The list is built once from SupportedMMTypes. Types with no assignment in
                    // the settings are left out, and later settings changes do not rebuild it.
                    foreach (Infoman.DBA.MERKMALTYPE mmtype in Data.Settings.SupportedMMTypes)
                    {
                        MerkmalZuweisung zuw = Settings.GetMerkmalZuweisung(mmtype);
                        if (zuw != null)
                        {
                            _MerkmalZuweisungen.Add(new MerkmalResolverHelper(zuw));
                        }
                    }
                }
                return _MerkmalZuweisungen;
            }
        }

        public ICommand SelectDefaultLanguageCommand
        {
            get
            {
                if (_SelectDefaultLanguageCommand == null)
                {
                    _SelectDefaultLanguageCommand = new Core.UI.RelayICommand(
                       p =>
                       {
                           Stammdaten.LandAuswahlDialog dlg = new Stammdaten.LandAuswahlDialog();
                           // Only a true dialog result changes anything. The ID is stored in the
                           // settings, and the chosen object is shown directly without a reload.
                           if (dlg.ShowDialog().GetValueOrDefault())
                           {
                               Settings.GeneralSettings.DefaultLandID = dlg.SelectedItem.ID;
                               SelectedDefaultLand = dlg.SelectedItem;
                           }
                       }
                   );
                }
                return _SelectDefaultLanguageCommand;
            }
        }

        public Land SelectedDefaultLand
        {
            get
            {
                // A null ID makes the getter return null without querying.
                if (_SelectedDefaultLand == null)
                {
                    if (Settings.GeneralSettings.DefaultLandID != null)
                    {
                        // An empty Land is stored before the task starts, so repeated gets during
                        // loading return it instead of starting further queries. The task's result
                        // then arrives through the setter, which raises PropertyChanged.
                        _SelectedDefaultLand = new Land();
                        Task.Run(() =>
                        {
                            try
                            {
                                SelectBuilder sle = new SelectBuilder()
                                {
                                    Fields = Field.All,
                                    From = TableName.FromMappableObject<Land>(),
                                    Where = FieldValueComparer.FromMappableObject<Land>(
                                        nameof(Land.ID),
                                        Operator.Equal,
                                        Settings.GeneralSettings.DefaultLandID
                                    )
                                };
                                // A missing row or any exception leaves an empty Land rather than
                                // null, which keeps the getter from starting another load.
                                SelectedDefaultLand = ConnectionHandler.SqlExecuteMapSingle<Land>(sle) ?? new Land();
                            }
                            catch (System.Exception)
                            {
                                SelectedDefaultLand = new Land();
                            }
                        });
                    }
                }
                return _SelectedDefaultLand;
            }
            set
            {
                _SelectedDefaultLand = value;
                RaisePropertyChanged(nameof(SelectedDefaultLand));
            }
        }

        public Data.Settings Settings { get; }

        /// <summary>
        /// Wraps one Merkmal assignment for binding. It shows the assigned type and offers commands
        /// to choose or clear its TypeID.
        /// </summary>
        public class MerkmalResolverHelper : Core.UI.NotifyBase
        {
            private Core.UI.RelayICommand _ClearSerienMerkmalTypeCommand;
            private MerkmalType _SelectedSerienMerkmalType;
            private Core.UI.RelayICommand _SelectSerienMerkmalTypeCommand;

            public MerkmalResolverHelper(MerkmalZuweisung zuweisung)
            {
                Zuweisung = zuweisung;
            }

            public ICommand ClearSerienMerkmalTypeCommand
            {
                get
                {
                    if (_ClearSerienMerkmalTypeCommand == null)
                    {
                        _ClearSerienMerkmalTypeCommand = new Core.UI.RelayICommand(
                            p => Zuweisung.TypeID != null,
                            p =>
                           {
                               Zuweisung.TypeID = null;
                               SelectedMerkmalType = null;
                           }
                        );
                    }
                    return _ClearSerienMerkmalTypeCommand;
                }
            }

            public MerkmalType SelectedMerkmalType
            {
                get
                {
                    // Unlike the country lookup, this getter does not check Zuweisung.TypeID. A
                    // query is started whenever the backing field is null, including right after
                    // the clear command sets it to null.
                    if (_SelectedSerienMerkmalType == null)
                    {
                        _SelectedSerienMerkmalType = new MerkmalType();
                        Task.Run(() =>
                        {
                            try
                            {
                                // The string set select is added so the loaded type carries its
                                // DefaultPimString for display.
                                SelectBuilder sle = new SelectBuilder()
                                {
                                    Fields = TableName.FromMappableObject<MerkmalType>(),
                                    From = TableName.FromMappableObject<MerkmalType>(),
                                    Where = FieldValueComparer.FromMappableObject<MerkmalType>(
                                        nameof(MerkmalType.ID),
                                        Operator.Equal,
                                        Zuweisung.TypeID
                                    )
                                };
                                PimStringHelper.AddPimStringSelect<MerkmalType>(sle,
                                                                            nameof(MerkmalType.StringSetID),
                                                                            nameof(MerkmalType.DefaultPimString));
                                // As with the country, a missing row or an error yields an empty
                                // MerkmalType, and the setter's notification updates the binding
                                // from the background task.
                                SelectedMerkmalType = ConnectionHandler.SqlExecuteMapSingle<MerkmalType>(sle) ?? new MerkmalType();
                            }
                            catch (System.Exception)
                            {
                                SelectedMerkmalType = new MerkmalType();
                            }
                        });
                    }
                    return _SelectedSerienMerkmalType;
                }
                set
                {
                    _SelectedSerienMerkmalType = value;
                    RaisePropertyChanged(nameof(SelectedMerkmalType));
                }
            }

            public ICommand SelectSerienMerkmalTypeCommand
            {
                get
                {
                    if (_SelectSerienMerkmalTypeCommand == null)
                    {
                        _SelectSerienMerkmalTypeCommand = new Core.UI.RelayICommand(
                           p =>
                           {
                               Stammdaten.MerkmalTypeAuswahlDialog dlg = new Stammdaten.MerkmalTypeAuswahlDialog();
                               if (dlg.ShowDialog().GetValueOrDefault())
                               {
                                   Zuweisung.TypeID = dlg.SelectedItem.ID;
                                   SelectedMerkmalType = dlg.SelectedItem;
                               }
                           }
                       );
                    }
                    return _SelectSerienMerkmalTypeCommand;
                }
            }

            public MerkmalZuweisung Zuweisung { get; }
        }

        public class UILanguage
        {
            public UILanguage(string key)
            {
                // Name is the culture's native name for the full key, while Key keeps only the
                // part before the first hyphen. For example, "de-DE" gives Key "de". A key that
                // starts with a hyphen or has no hyphen is kept whole.
                CultureInfo cult = CultureInfo.GetCultureInfo(key);
                this.Name = cult.NativeName;
                int indexOf = key.IndexOf("-");
                if (indexOf > 0)
                {
                    key = key.Substring(0, indexOf);
                }
                Key = key;
            }

            public string Key { get; }
            public string Name { get; }
        }
    }
}
