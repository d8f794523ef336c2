/*
 * Maps country values in an import source to another country representation, using the Land rows
 * in the database as the mapping table. Prepare reads every Land row once and builds an
 * upper-cased lookup from the column chosen by Mode to the target column. Transform then looks up
 * each incoming value in that lookup. Values that are not found are handled according to
 * ErrorHandling: they are returned unchanged, replaced by FallbackValue, or raised as an
 * exception. Prepare must run before Transform. It must also run again after Mode changes, because
 * the property setters do not rebuild the lookup.
 */
using de.BrileTia.Core.Reflection;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.Metro.Dialogs.ImportExport.Sources;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace de.BrileTia.PIM.Tools.Import.CSVImportDialog.Transformations
{
    [TypeInfo("PIM Land Mapper", "Mapper für PIM Ländercodes. Kann bspw. verwendet werden, um Alpha-2 codes in Alpha-3 codes zu wandeln. Die Werte werden im Editor unter 'Hauptfenster' -> 'Land' hinterlegt.")]
    public class LandTransformation : TransformationBase
    {
        #region Private Fields

        private TransformationValueMapperErrorHandeling _ErrorHandling;

        private string _FallbackValue;

        /// <summary>
        /// Built by Prepare and null until then; Transform treats null as the sign that Prepare has
        /// not been called.
        /// </summary>
        private ReadOnlyDictionary<string, string> _Lookup;

        private LandTransformationMode _Mode;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// The template comes from the single shared resource dictionary instance, so every
        /// transformation shows the same editor.
        /// </summary>
        public override DataTemplate EditTemplate
        {
            get
            {
                return (DataTemplate)LandTransformationResources.Instance["LandTransformationDataTemplate"];
            }
        }

        /// <summary>
        /// Decides what Transform returns for a value that has no entry in the lookup; it is stored
        /// as an XML attribute.
        /// </summary>
        [XmlAttribute]
        public TransformationValueMapperErrorHandeling ErrorHandling
        {
            get
            {
                return _ErrorHandling;
            }
            set
            {
                _ErrorHandling = value;
                RaisePropertyChanged("ErrorHandling");
                RaiseChanged();
            }
        }

        /// <summary>
        /// Returned for unmatched values only when ErrorHandling is FallbackValueProperty, and may
        /// be null. Because it carries no XmlAttribute or XmlIgnore marker, XmlSerializer writes it
        /// as a child element.
        /// </summary>
        public string FallbackValue
        {
            get
            {
                return _FallbackValue;
            }
            set
            {
                _FallbackValue = value;
                RaisePropertyChanged("FallbackValue");
                RaiseChanged();
            }
        }

        /// <summary>
        /// Not serialized and assigned only inside Prepare, so it is rebuilt from the database each
        /// time Prepare runs; assigning it does not call RaiseChanged.
        /// </summary>
        [XmlIgnore]
        public ReadOnlyDictionary<string, string> Lookup
        {
            get
            {
                return _Lookup;
            }
            private set
            {
                _Lookup = value;
                RaisePropertyChanged("Lookup");
            }
        }

        /// <summary>
        /// Changing Mode leaves an existing Lookup untouched; the new mapping takes effect only
        /// after the next Prepare.
        /// </summary>
        [XmlAttribute]
        public LandTransformationMode Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                _Mode = value;
                RaisePropertyChanged("Mode");
                RaiseChanged();
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override void Prepare(IDataSourceReader file, TargetField target)
        {
            // Base preparation runs first. The lookup is then filled from a select of all Land
            // rows, which are handed one by one to the callback.
            base.Prepare(file, target);
            var dic = new Dictionary<string, string>();
            ConnectionHandler.SqlExecuteMap<Land>(PimMappableHelper.GetSelectAll<Land>(), land =>
            {
                string from;
                // The first switch picks the key column and the second picks the value column.
                // Both cover the same six modes, so any other enum value throws here, inside the
                // row callback.
                switch (Mode)
                {
                    case LandTransformationMode.Alpha2ToAlpa3:
                    case LandTransformationMode.Alpha2ToName:
                        from = land.Alpha2Code;
                        break;

                    case LandTransformationMode.Alpha3ToAlpa2:
                    case LandTransformationMode.Alpha3ToName:
                        from = land.Alpha3Code;
                        break;

                    case LandTransformationMode.NameToAlpha2:
                    case LandTransformationMode.NameToAlpha3:
                        from = land.Bezeichnung;
                        break;

                    default:
                        throw new InvalidOperationException($"Mode {Mode} is not valid as source!");
                }

                string to;
                switch (Mode)
                {
                    case LandTransformationMode.Alpha3ToAlpa2:
                    case LandTransformationMode.NameToAlpha2:
                        to = land.Alpha2Code;
                        break;

                    case LandTransformationMode.Alpha2ToAlpa3:
                    case LandTransformationMode.NameToAlpha3:
                        to = land.Alpha3Code;
                        break;

                    case LandTransformationMode.Alpha2ToName:
                    case LandTransformationMode.Alpha3ToName:
                        to = land.Bezeichnung;
                        break;

                    default:
                        throw new InvalidOperationException($"Mode {Mode} is not valid as target!");
                }

                // Rows with a null or empty source column are skipped, so no empty key enters the
                // lookup. Keys are upper-cased so that matching ignores case, and when two rows
                // share a key the first one read wins. The stored value may be null or empty.
                // Example: in Alpha2ToAlpa3 mode, a row with Alpha2Code "de" and Alpha3Code "DEU"
                // is stored as "DE" -> "DEU".
                if (!string.IsNullOrEmpty(from))
                {
                    from = from.ToUpper();
                    if (!dic.ContainsKey(from))
                    {
                        dic.Add(from, to);
                    }
                }
                return true;
            });
            Lookup = new ReadOnlyDictionary<string, string>(dic);
        }

        public override object Transform(object obj, TargetField target)
        {
            if (Lookup == null)
            {
                throw new InvalidOperationException($"Call {GetType()}.{nameof(Prepare)}() first!");
            }

            // A null input becomes an empty key. That key never matches, since Prepare skipped
            // empty keys, so null always falls through to ErrorHandling. Example: the input "de"
            // is upper-cased to "DE" and returns "DEU" from the entry above.
            var key = (obj?.ToString()?.ToUpper()) ?? string.Empty;
            if (Lookup.TryGetValue(key, out var value))
            {
                return value;
            }

            switch (ErrorHandling)
            {
                // Returns the original object, not the upper-cased key.
                case TransformationValueMapperErrorHandeling.ReturnInput:
                    return obj;

                case TransformationValueMapperErrorHandeling.Exception:
                    throw new InvalidOperationException($"Value {obj} not found!");

                case TransformationValueMapperErrorHandeling.FallbackValueProperty:
                    return FallbackValue;

                // Any other ErrorHandling value behaves like Exception.
                default:
                    throw new InvalidOperationException($"Value {obj} not found!");
            }
        }

        #endregion Public Methods
    }
}
