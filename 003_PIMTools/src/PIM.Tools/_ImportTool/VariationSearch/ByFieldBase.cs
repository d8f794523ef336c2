/*
 * Finds an existing article variation by comparing one value of the import row with a column of
 * ArtikelVariation in the database. The base Search reads the row value through FieldValue and
 * lets FieldValueIsValid reject it. It then builds either an IS NULL condition or an equality
 * condition on VariationFieldName and selects a single ArtikelVariation. Three concrete searches,
 * by GTIN, SKU and SKU 2, each supply the row property, the field name and an order index that is
 * used for sorting.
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
using System.Linq;
using System.Xml.Serialization;

namespace de.BrileTia.PIM.Tools.Import.VariationSearch
{
    internal abstract class ByFieldBase : SearchVariationBase
    {

        #region Public Properties

        /// <summary>
        /// Name that is passed to the ArtikelVariation mapping to build the where condition.
        /// </summary>
        public abstract string VariationFieldName { get; }

        #endregion Public Properties

        #region Public Methods

        public abstract object FieldValue(DataSet set);

        /// <summary>
        /// The default accepts every value, including null; subclasses narrow it.
        /// </summary>
        public virtual bool FieldValueIsValid(DataSet set, object value)
        {
            return true;
        }

        public override ArtikelVariation Search(DataSet set, Artikel artikel, List<string> importLogMessages, Merkmal farbe, Merkmal groesse)
        {
            var value = FieldValue(set);
            if (!FieldValueIsValid(set, value))
            {
                // A rejected value ends the search with null, without querying the database.
                return null;
            }

            IWhereBuilder whereBuilder;
            // A null value that passed validation is searched with IS NULL, because an equality
            // comparison with NULL matches no row in SQL. All three subclasses below reject null,
            // so they always take the equality branch.
            if (value == null)
            {
                whereBuilder = IsNull.FromMappableObject<ArtikelVariation>(VariationFieldName, false, true);
            }
            else
            {
                whereBuilder = FieldValueComparer.FromMappableObject<ArtikelVariation>(VariationFieldName, Operator.Equals, value, true);
            }

            // All columns are selected so that the complete variation object can be mapped from
            // the row.
            return
                ConnectionHandler.SqlExecuteMapSingle<ArtikelVariation>(
                    new SelectBuilder
                    {
                        Fields = Field.All,
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = whereBuilder
                    });
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Searches by the second SKU. Order index 2 sorts it after GTIN and SKU, and its constructor
    /// disables it by default.
    /// </summary>
    internal class BySKU2 : ByFieldBase
    {
        public const int DefaultOrderIndexValue = 2;

        #region Constructors

        public BySKU2()
        {
            IsEnabled = false;
        }

        #endregion Constructors

        #region Public Properties

        public override int DefaultOrderIndex
        {
            get
            {
                return DefaultOrderIndexValue;
            }
        }

        public override string Name
        {
            get
            {
                return "SKU 2";
            }
        }

        public override string VariationFieldName
        {
            get
            {
                return "SKU2";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override object FieldValue(DataSet set)
        {
            return set.SKU2;
        }

        public override bool FieldValueIsValid(DataSet set, object value)
        {
            // Rejecting null keeps an empty SKU 2 from turning into an IS NULL search, which would
            // match variations that have no SKU 2.
            return base.FieldValueIsValid(set, value) && value != null;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Searches by SKU. Order index 1 places it between GTIN and SKU 2, and it is disabled by
    /// default.
    /// </summary>
    internal class BySKU1 : ByFieldBase
    {
        public const int DefaultOrderIndexValue = 1;

        #region Constructors

        public BySKU1()
        {
            IsEnabled = false;
        }

        #endregion Constructors

        #region Public Properties

        public override int DefaultOrderIndex
        {
            get
            {
                return DefaultOrderIndexValue;
            }
        }

        public override string Name
        {
            get
            {
                return "SKU";
            }
        }

        public override string VariationFieldName
        {
            get
            {
                return "SKU";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override object FieldValue(DataSet set)
        {
            return set.SKU;
        }

        public override bool FieldValueIsValid(DataSet set, object value)
        {
            // Rejecting null means only rows that carry a SKU are searched.
            return base.FieldValueIsValid(set, value) && value != null;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Searches by GTIN. Order index 0 sorts it first, and since it has no constructor it keeps the
    /// base default of enabled.
    /// </summary>
    internal class ByGTIN : ByFieldBase
    {
        public const int DefaultOrderIndexValue = 0;

        #region Public Properties

        public override int DefaultOrderIndex
        {
            get
            {
                return DefaultOrderIndexValue;
            }
        }

        public override string Name
        {
            get
            {
                return "GTIN";
            }
        }

        public override string VariationFieldName
        {
            get
            {
                return "GTIN";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override object FieldValue(DataSet set)
        {
            // The row's EANGTIN value is compared with the variation's GTIN field.
            return set.EANGTIN;
        }

        public override bool FieldValueIsValid(DataSet set, object value)
        {
            return base.FieldValueIsValid(set, value) && value != null;
        }

        #endregion Public Methods
    }
}
