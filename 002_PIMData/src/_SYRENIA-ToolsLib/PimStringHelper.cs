/*
 * Extends a SelectBuilder with a subquery column that fetches the Value of a PIMString belonging
 * to the string set referenced by the outer row. The subquery is optionally limited to one
 * language.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Data;

public static class PimStringHelper
{
    /// <summary>
    /// Shorthand for when the set-ID property and the alias property belong to the same mapped
    /// type.
    /// </summary>
    public static SelectBuilder AddPimStringSelect<TSetIDAlias>(this SelectBuilder sb, string nameofTSetIDProperty, string nameofTAliasProperty, long? langID = null) where TSetIDAlias : MappableObject
    {
        return AddPimStringSelect<TSetIDAlias, TSetIDAlias>(sb, nameofTSetIDProperty, nameofTAliasProperty, langID);
    }

    /// <summary>
    /// The subquery matches PIMString.IDStringSet against the TSetID property and filters by IDLand
    /// only when langID is given. It sorts by IDLand ascending and keeps one row, so without a
    /// language the string with the lowest IDLand wins. The column is named after the TAlias
    /// property's field.
    /// </summary>
    public static SelectBuilder AddPimStringSelect<TSetID, TAlias>(this SelectBuilder sb, string nameofTSetIDProperty, string nameofTAliasProperty, long? langID) where TSetID : MappableObject where TAlias : MappableObject
    {
        IWhereBuilder langIDComparer = null;
        if (langID.HasValue) langIDComparer = FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDLand), Operator.Equals, langID, true);
        FieldCollection selectFields = sb.GetFieldsAsFieldsCollection();
        SubqueryField subq = new SubqueryField
        {
            Select = new SelectBuilder
            {
                Fields = Field.FromMappableObject<PIMString>(nameof(PIMString.Value), true),
                From = TableName.FromMappableObject<PIMString>(),
                Where = new AndWhere
                {
                    langIDComparer,
                    FieldComparer.FromMappableObject<TSetID, PIMString>(nameofTSetIDProperty, Operator.Equals, nameof(PIMString.IDStringSet))
                },
                Limit = new Limit(1),
                OrderBy = OrderBy.FromMappableObject<PIMString>(nameof(PIMString.IDLand), SortDirection.Ascending, true)
            },
            Alias = MappableObject.GetFieldByPropertyName<TAlias>(nameofTAliasProperty)
        };
        selectFields.Add(subq);

        // Returns the same builder so calls can be chained.
        return sb;
    }
}
