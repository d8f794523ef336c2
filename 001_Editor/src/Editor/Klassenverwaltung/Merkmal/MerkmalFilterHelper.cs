/*
 * Extension methods that narrow a select over U rows to those linked, through the T assignment
 * table, to matching Merkmal records. Each method adds a correlated count subquery to the select
 * list under an alias and then adds a HAVING condition on that alias, so the filter is applied to
 * the computed count rather than in WHERE. The same builder is changed and returned, so calls can
 * be chained, and every added HAVING condition is combined with the existing ones by AND. The
 * text-filter variant leaves the builder untouched when the filter is blank.
 */
using System;
using System.Linq;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor
{
    using Data = de.BrileTia.Data;

    public static class MerkmalFilterHelper
    {
        public static SelectBuilder AddHasMerkmalFilter<T, U>(this SelectBuilder sb, long merkmalID)
            where T : HasMerkmalBase
            where U : IDObject
        {
            // The alias carries the Merkmal ID, so filters for different IDs get separate columns;
            // for merkmalID 42 it is "hasMerkmalCount42", and the HAVING condition below refers to
            // that name.
            var countAlias = "hasMerkmalCount" + merkmalID;
            var fields = sb.GetFieldsAsFieldsCollection();
            // Correlated subquery: it counts T rows with this MerkmalID whose ForeignKey equals
            // the ID column of the outer U row, so a count above zero means the row has the
            // Merkmal.
            var fieldsCounts = new SubqueryField()
            {
                Alias = countAlias,
                Select = new SelectBuilder()
                {
                    Fields = Count.All,
                    From = TableName.FromMappableObject<T>(),
                    Where = new AndWhere()
                    {
                        FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.MerkmalID), Data.SQL.Builder.Operator.EqualTo, merkmalID),
                        FieldComparer.FromMappableObject<T, U>(nameof(HasMerkmalBase.ForeignKey), Data.SQL.Builder.Operator.EqualTo, "ID")
                    },
                }
            };
            fields.Add(fieldsCounts);
            // The count is a select-list alias, so it can only be tested in HAVING, not in WHERE.
            sb.GetHavingAsAnd().Add(new FieldValueComparer(countAlias, Data.SQL.Builder.Operator.GreaterThan, 0));
            return sb;
        }

        public static SelectBuilder AddHasMerkmalTypeFilter<T, U>(this SelectBuilder sb, MerkmalZuweisung zuweisung, bool hasNone = false)
            where T : HasMerkmalBase
            where U : IDObject
        {
            // The alias is keyed by the Merkmal type, not by a single Merkmal, so one column per
            // type is added.
            var countAlias = "hasMerkmalTypeCount" + zuweisung.TypeID;
            var fields = sb.GetFieldsAsFieldsCollection();
            // Joining T with Merkmal lets the subquery count every assigned Merkmal of the given
            // type for the outer row, whichever Merkmal it is.
            var fieldsCounts = new SubqueryField()
            {
                Alias = countAlias,
                Select = new SelectBuilder()
                {
                    Fields = Count.All,
                    From = JoinBuilder.FromMappableRelation<T, Merkmal>(),
                    Where = new AndWhere()
                    {
                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Data.SQL.Builder.Operator.EqualTo, zuweisung.TypeID),
                        FieldComparer.FromMappableObject<T, U>(nameof(HasMerkmalBase.ForeignKey), Data.SQL.Builder.Operator.EqualTo, "ID")
                    },
                }
            };
            fields.Add(fieldsCounts);

            IWhereBuilder where;
            // With hasNone the filter keeps rows that have no Merkmal of this type (count = 0);
            // otherwise it keeps rows that have at least one.
            if (hasNone)
            {
                where = new FieldValueComparer(countAlias, Data.SQL.Builder.Operator.EqualTo, 0);
            }
            else
            {
                where = new FieldValueComparer(countAlias, Data.SQL.Builder.Operator.GreaterThan, 0);
            }
            sb.GetHavingAsAnd().Add(where);
            return sb;
        }

        public static SelectBuilder AddMerkmalFilter<T, U>(this SelectBuilder sb, MerkmalZuweisung merkmal, string filter)
            where T : HasMerkmalBase
            where U : IDObject
        {
            // The default field name comes from merkmal.Type, so two calls for the same type use
            // the same alias.
            return sb.AddMerkmalFilter<T, U>(merkmal, filter, $"filter{merkmal.Type}");
        }

        public static SelectBuilder AddMerkmalFilter<T, U>(this SelectBuilder sb, MerkmalZuweisung merkmal, string filter, string fieldname)
            where T : HasMerkmalBase
            where U : IDObject
        {
            // An empty or whitespace-only filter adds neither a field nor a condition.
            if (string.IsNullOrWhiteSpace(filter))
            {
                return sb;
            }

            // If Fields is not already a FieldCollection, the existing fields are wrapped in a new
            // one and put back, so the subquery can be appended without dropping them.
            var fields = sb.Fields as FieldCollection;
            if (fields == null)
            {
                fields = new FieldCollection(sb.Fields);
                sb.Fields = fields;
            }

            WhereCollection whereMerkmal;
            // A filter containing "!" joins the three LIKE conditions with AND, so all of them
            // must hold; otherwise they are joined with OR and one match is enough.
            if (filter?.Contains("!") == true)
            {
                whereMerkmal = new AndWhere();
            }
            else
            {
                {
                    whereMerkmal = new OrWhere();
                }
            }

            // die das Merkmal will nach Name, kurztext , NonLokalizedName durchsuchen
            whereMerkmal.AddLikeWhereFrontBackWhitespaceBuilder<Merkmal>(nameof(Merkmal.NameString), filter, false);
            whereMerkmal.AddLikeWhereFrontBackWhitespaceBuilder<Merkmal>(nameof(Merkmal.ShortCutIM32), filter, false);
            whereMerkmal.AddLikeWhereFrontBackWhitespaceBuilder<Merkmal>(nameof(Merkmal.NonLocalizedName), filter, false);

            #region Build
            // The inner select builds the derived table "mms" from Merkmal rows of the requested
            // type joined to T, with shortcut, non-localized name, foreign key and the localized
            // name added via AddPimStringSelect. The outer count then keeps the rows whose
            // ForeignKey matches the outer U ID and that pass the text conditions.
            var joinSelect = new SubqueryField()
            {
                Alias = fieldname,
                Select = new SelectBuilder()
                {
                    Fields = Count.All,
                    From = new SelectBuilder()
                    {
                        Fields = new FieldCollection(
                            Field.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32), true),
                            Field.FromMappableObject<Merkmal>(nameof(Merkmal.NonLocalizedName), true),
                            Field.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), true)
                        ),
                        From = JoinBuilder.FromMappableRelation<T, Merkmal>(),
                        Where = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Data.SQL.Builder.Operator.EqualTo, merkmal.TypeID),
                    }.AddPimStringSelect<Merkmal>("StringSetID", nameof(Merkmal.NameString)).As("mms"),
                    Where = new AndWhere()
                    {
                        new FieldComparer(MappableObject.GetFieldByPropertyName<T>(nameof(HasMerkmalBase.ForeignKey), false), Data.SQL.Builder.Operator.EqualTo,
                        MappableObject.GetFieldByPropertyName<U>(nameof(IDObject.ID), true)),
                        whereMerkmal
                    },
                }
            };
            #endregion

            fields.Add(joinSelect);
            // Same wrapping as for Fields: an existing non-AndWhere HAVING becomes the first part
            // of a new AndWhere, so the new condition is ANDed with it.
            var having = sb.Having as AndWhere;
            if (having == null)
            {
                having = new AndWhere(sb.Having);
                sb.Having = having;
            }

            // Only rows with at least one matching Merkmal of this type remain.
            having.Add(new FieldValueComparer(fieldname, Data.SQL.Builder.Operator.GreaterThan, 0));
            return sb;
        }
    }
}
