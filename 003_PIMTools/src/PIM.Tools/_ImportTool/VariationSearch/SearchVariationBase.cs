/*
 * Base for the strategies that look up an existing article variation for an import row. Each
 * strategy has a display name, an enable flag that raises change notifications, and a fixed order
 * index. Comparison uses only that index, so sorting strategies puts the lowest index first and
 * gives strategies with equal indexes no defined order among themselves.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.Metro.Dialogs.ImportExport.Sources;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace de.BrileTia.PIM.Tools.Import.VariationSearch
{
    internal abstract class SearchVariationBase : NotifyBase, IComparable<SearchVariationBase>, IComparable
    {
        #region Private Fields

        /// <summary>
        /// Strategies start out enabled; subclasses can switch themselves off in their
        /// constructors.
        /// </summary>
        private bool _IsEnabled = true;

        #endregion Private Fields

        #region Public Properties

        public abstract int DefaultOrderIndex { get; }
        public abstract string Name { get; }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        #endregion Public Properties

        #region Public Methods

        public abstract ArtikelVariation Search(DataSet set, Artikel artikel, List<string> importLogMessages, Merkmal farbe, Merkmal groesse);

        #endregion Public Methods

        #region IComparable<SearchVariationBase> Member

        public int CompareTo(SearchVariationBase other)
        {
            // A null other is treated as smaller, so any instance sorts after null.
            if (other == null)
            {
                return 1;
            }

            return DefaultOrderIndex.CompareTo(other.DefaultOrderIndex);
        }

        #endregion IComparable<SearchVariationBase> Member

        #region IComparable Member

        public int CompareTo(object obj)
        {
            // Unlike the typed overload, this one throws for null as well as for other types. The
            // message names the offending type, or {null} when there is no object.
            var other = obj as SearchVariationBase;
            if (other == null)
            {
                throw new InvalidOperationException("Can not compare " + (obj?.GetType()?.FullName ?? "{null}") + " to " + typeof(SearchVariationBase).FullName + "!");
            }
            return CompareTo(other);
        }

        #endregion IComparable Member
    }
}
