/*
 * Extends Merkmal with a selection flag and usage figures for the editor. UsedInArtikelCount and
 * UsedInVariationCount come from SQL. Each of their setters also raises a change for TotalUsedIn,
 * which is derived from the two. UsedInSuppliers lazily builds a query for this ID that collects
 * suppliers through article links and through variation links. It unions both sets, counts rows
 * per supplier, and maps the result to SupplierCount objects ordered by that count.
 */
namespace de.BrileTia.PIM.Editor.Objects;

using System.Collections.Generic;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

public class EditorMerkmal : Merkmal, ISelectableIDObject, IIDObject, ISelectableObject
{
  private bool _IsSelected;
  private int? _UsedInArtikelCount;
  private AsyncLazy<List<SupplierCount>> _UsedInSuppliers;
  private int? _UsedInVariationCount;

  public bool IsSelected
  {
    get
    {
      return this._IsSelected;
    }

    set
    {
      this._IsSelected = value;
      this.RaisePropertyChanged(nameof(this.IsSelected));
    }
  }

  /// <summary>
  /// A missing count is treated as absent rather than as zero: 3 and null gives 3, 3 and 5 gives 8,
  /// and it is null only when both counts are null.
  /// </summary>
  public int? TotalUsedIn
  {
    get
    {
      if (this.UsedInVariationCount == null)
      {
        return this.UsedInArtikelCount;
      }
      else if (this.UsedInArtikelCount == null)
      {
        return this.UsedInVariationCount;
      }
      else if (this.UsedInArtikelCount != null
        && this.UsedInVariationCount != null)
      {
        return this.UsedInArtikelCount + this.UsedInVariationCount;
      }

      return null;
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public int? UsedInArtikelCount
  {
    get
    {
      return this._UsedInArtikelCount;
    }

    set
    {
      this._UsedInArtikelCount = value;
      this.RaisePropertyChanged(nameof(this.UsedInArtikelCount));
      // TotalUsedIn has no field of its own, so a change to either count must also announce a
      // change to TotalUsedIn.
      this.RaisePropertyChanged(nameof(this.TotalUsedIn));
    }
  }

  public AsyncLazy<List<SupplierCount>> UsedInSuppliers
  {
    get
    {
      // The AsyncLazy is created on first read and the same instance is returned afterwards.
      // this.ID is read when the factory runs, not when the property is first read.
      return this._UsedInSuppliers ??= new AsyncLazy<List<SupplierCount>>(() =>
      {
        var qb = new SelectBuilder();
        // The COUNT gets the column alias of SupplierCount.UsedCount so the mapper writes it into
        // that property; the other three fields identify the supplier.
        qb.Fields = new FieldCollection()
        {
          Field.FromMappableObject<SupplierCount>(nameof(Lieferant.ID)),
          Field.FromMappableObject<SupplierCount>(nameof(Lieferant.ShortCutIM32)),
          Field.FromMappableObject<SupplierCount>(nameof(Lieferant.Description)),
          new Count(MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.ID))) { Alias = MappableObject.GetFieldByPropertyName<SupplierCount>(nameof(SupplierCount.UsedCount)) },
        };
        // The outer query reads everything from a derived table "tab" built on the union
        // "innerTab". Each union row is one supplier reached through one link.
        qb.From = new SubqueryField()
        {
          Alias = "tab",
          Select =
          new SelectBuilder()
          {
            Fields = Field.All,
            From = new Union()
            {
              new SubqueryField()
              {
                // The first branch yields supplier rows for articles linked to this Merkmal
                // through ArtikelMerkmal. The second branch follows Artikel to ArtikelVariation to
                // VariationsMerkmal for variation links. Inner joins drop suppliers with no
                // matching link.
                Select = new SelectBuilder()
                {
                  Fields = TableName.FromMappableObject<Lieferant>(),
                  From = new JoinBuilder()
                  {
                    Left = JoinBuilder.FromMappableRelation<Lieferant, Artikel>(),
                    Join = Join.Inner,
                    Right = TableName.FromMappableObject<ArtikelMerkmal>(),
                    On = FieldComparer.FromMappableRelation<Artikel, ArtikelMerkmal>(),
                  },
                  Where = FieldValueComparer.FromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.MerkmalID), Operator.Equal, this.ID),
                },
              },
              new SubqueryField()
              {
                Select = new SelectBuilder()
                {
                  Fields = TableName.FromMappableObject<Lieferant>(),
                  From = new JoinBuilder()
                  {
                    Left = new JoinBuilder()
                    {
                      Left = JoinBuilder.FromMappableRelation<Lieferant, Artikel>(),
                      Join = Join.Inner,
                      Right = TableName.FromMappableObject<ArtikelVariation>(),
                      On = FieldComparer.FromMappableRelation<Artikel, ArtikelVariation>(),
                    },
                    Join = Join.Inner,
                    Right = TableName.FromMappableObject<VariationsMerkmal>(),
                    On = FieldComparer.FromMappableRelation<ArtikelVariation, VariationsMerkmal>(),
                  },
                  Where = FieldValueComparer.FromMappableObject<VariationsMerkmal>(nameof(VariationsMerkmal.MerkmalID), Operator.Equal, this.ID),
                },
              },
            }.All(true).Alias("innerTab"),
          },
        };
        // Grouping by the same three columns that are selected makes the COUNT give the number of
        // union rows per supplier.
        qb.Group = new GroupByCollection()
        {
          GroupBy.FromMappableObject<SupplierCount>(nameof(Lieferant.ID)),
          GroupBy.FromMappableObject<SupplierCount>(nameof(Lieferant.ShortCutIM32)),
          GroupBy.FromMappableObject<SupplierCount>(nameof(Lieferant.Description)),
        };
        // The supplier with the most uses comes first.
        qb.OrderBy = OrderBy.FromMappableObject<SupplierCount>(nameof(SupplierCount.UsedCount), SortDirection.Descending);
        return ConnectionHandler.SqlExecuteMapAll<List<SupplierCount>, SupplierCount>(qb);
      });
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public int? UsedInVariationCount
  {
    get
    {
      return this._UsedInVariationCount;
    }

    set
    {
      this._UsedInVariationCount = value;
      this.RaisePropertyChanged(nameof(this.UsedInVariationCount));
      this.RaisePropertyChanged(nameof(this.TotalUsedIn));
    }
  }

  /// <summary>
  /// Result row type: Lieferant columns plus the aliased COUNT column from UsedInSuppliers.
  /// </summary>
  public class SupplierCount : Lieferant
  {
    private int _UsedCount;

    [MappableAttribute(Direction = MapDirection.FromSQL)]
    public int UsedCount
    {
      get
      {
        return this._UsedCount;
      }

      set
      {
        this._UsedCount = value;
        this.RaisePropertyChanged(nameof(this.UsedCount));
      }
    }
  }
}
