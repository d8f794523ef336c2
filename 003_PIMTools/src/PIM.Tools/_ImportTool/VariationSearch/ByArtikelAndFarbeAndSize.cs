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

namespace de.BrileTia.PIM.Tools.Import.VariationSearch
{
    /// <summary>
    /// Finds a variation of the given Artikel whose colour and size Merkmal values both match. It
    /// returns null without querying when the Artikel or either Merkmal is missing or empty.
    /// </summary>
    internal class ByArtikelAndFarbeAndSize : SearchVariationBase
    {
        /// <summary>
        /// Lower values sort earlier in SearchVariationBase.CompareTo. In the shown strategies GTIN
        /// is 0, then SKU 1, SKU2 2, SKU+SKU2 3, Lieferantenfarbe 4 and this one 5.
        /// </summary>
        public const int DefaultOrderIndexValue = 5;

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
                return "Artikel + Farbe + Größe";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override ArtikelVariation Search(DataSet set, Artikel artikel, List<string> importLogMessages, Merkmal farbe, Merkmal groesse)
        {
            if (artikel == null)
            {
                return null;
            }
            if (farbe == null || farbe.IsEmpty)
            {
                return null;
            }
            if (groesse == null || groesse.IsEmpty)
            {
                return null;
            }

            // The Merkmal subqueries are selected as columns named FARBE and GROESSE and filtered
            // in HAVING, because in MySQL HAVING may refer to select-list aliases and WHERE may
            // not.
            return
                ConnectionHandler.SqlExecuteMapSingle<ArtikelVariation>(
                    new SelectBuilder
                    {
                        Fields = new FieldCollection()
                        {
                            TableName.FromMappableObject<ArtikelVariation>(),
                            ImportTool.GetMerkmalSelectBuilderForArtVariationSearchSubQuery(farbe, "FARBE"),
                            ImportTool.GetMerkmalSelectBuilderForArtVariationSearchSubQuery(groesse, "GROESSE")
                        },
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = FieldValueComparer.FromMappableObject<ArtikelVariation>("IDArtikel", Operator.Equals, artikel.ID, true),
                        Having = new AndWhere
                        {
                            ImportTool.GetMerkmalSelectBuilderForArtVariationWhere("FARBE", farbe),
                            ImportTool.GetMerkmalSelectBuilderForArtVariationWhere("GROESSE", groesse)
                        }
                    });
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Matches on the Artikel together with the supplier colour from the import row. It needs an
    /// Artikel and a Lieferantenfarbe that is not blank.
    /// </summary>
    internal class ByArtikelAndLieferantenfarbe : SearchVariationBase
    {
        public const int DefaultOrderIndexValue = 4;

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
                return "Artikel + Lieferantenfarbe";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override ArtikelVariation Search(DataSet set, Artikel artikel, List<string> importLogMessages, Merkmal farbe, Merkmal groesse)
        {
            if (artikel == null)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(set.Lieferantenfarbe))
            {
                return null;
            }

            return
                ConnectionHandler.SqlExecuteMapSingle<ArtikelVariation>(
                    new SelectBuilder
                    {
                        Fields = TableName.FromMappableObject<ArtikelVariation>(),
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = new AndWhere
                        {
                            FieldValueComparer.FromMappableObject<ArtikelVariation>("IDArtikel", Operator.Equals, artikel.ID, true),
                            FieldValueComparer.FromMappableObject<ArtikelVariation>("Lieferantfarbe", Operator.Equals, set.Lieferantenfarbe, true)
                        }
                    });
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Matches on both SKU values regardless of Artikel, colour or size.
    /// </summary>
    internal class BySKU1AndSKU2 : SearchVariationBase
    {
        public const int DefaultOrderIndexValue = 3;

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
                return "SKU + SKU2";
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override ArtikelVariation Search(DataSet set, Artikel artikel, List<string> importLogMessages, Merkmal farbe, Merkmal groesse)
        {
            return
                ConnectionHandler.SqlExecuteMapSingle<ArtikelVariation>(
                    new SelectBuilder
                    {
                        Fields = Field.All,
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = new AndWhere
                        {
                            FieldValueComparer.FromMappableObject<ArtikelVariation>("SKU", Operator.Equals, set.SKU, true),
                            FieldValueComparer.FromMappableObject<ArtikelVariation>("SKU2", Operator.Equals, set.SKU2, true)
                        }
                    });
        }

        #endregion Public Methods
    }
}
