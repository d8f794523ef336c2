using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Data;

public static class PimStringHelper
{
    public static SelectBuilder AddPimStringSelect<TSetIDAlias>(this SelectBuilder sb, string nameofTSetIDProperty, string nameofTAliasProperty, long? langID = null) where TSetIDAlias : MappableObject
    {
        return AddPimStringSelect<TSetIDAlias, TSetIDAlias>(sb, nameofTSetIDProperty, nameofTAliasProperty, langID);
    }

    /// <summary>Keeps the rows whose PIM string (read by AddPimStringSelect under the property's alias) contains the search text; HAVING, as it is an alias.</summary>
    public static SelectBuilder AddStringValueSearch<T>(this SelectBuilder sb, string nameofAliasProperty, string search) where T : MappableObject
    {
        if (string.IsNullOrWhiteSpace(search)) return sb;
        sb.GetHavingAsAnd().Add(new FieldValueComparer(new Field(MappableObject.GetFieldByPropertyName<T>(nameofAliasProperty)), Operator.Like, "%" + search.Trim() + "%"));
        return sb;
    }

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

        return sb;
    }
}
