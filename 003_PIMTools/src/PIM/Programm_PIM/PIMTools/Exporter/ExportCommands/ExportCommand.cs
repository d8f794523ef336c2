/*
 * Base type for the exports that ExportTool discovers: each subclass supplies a select query.
 * ExportTool calls Prepare first, then GetHeaderLine once, then GetDataLine once per row of that
 * query. The default header and data implementations copy every reader column as it is.
 * AddMerkmalSelect lets subclasses add a column holding the text of one Merkmal of a given type
 * for each row of T.
 */
using System.Collections.Generic;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Data;
using de.BrileTia.Infoman.DBA;
using System.Data;

namespace de.BrileTia.PIM.Tools.Export.ExportCommands
{
    abstract class ExportCommand
    {
        /// <summary>
        /// Builds a subquery that inner-joins THasMerkmal to Merkmal, filters to the given Merkmal
        /// type and to rows whose ForeignKey equals T's ID, and appends it to sb under the alias
        /// name. It mutates and returns the same sb.
        /// </summary>
        protected static SelectBuilder AddMerkmalSelect<T, THasMerkmal>(SelectBuilder sb, string name, MERKMALTYPE type, MerkmalStringFormat format = MerkmalStringFormat.MultipleStringSet)
            where T : IDObject
            where THasMerkmal : HasMerkmalBase
        {
            long typeID = MerkmalTypeMap.GetTypeID(type);

            ISelectField js = Field.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.ShortCutIM32), true);
            // Uses the non-localized name, or, when that is null, the first PIMString of the
            // Merkmal's string set ordered by IDLand ascending.
            ISelectField jd = new IfNull()
            {
                Field = Field.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.NonLocalizedName), true),
                AltenativeValue = new SubqueryField()
                {
                    Select = new SelectBuilder()
                    {
                        Fields = Field.FromMappableObject<PIMString>(nameof(PIMString.Value), true),
                        From = TableName.FromMappableObject<PIMString>(),
                        Where = FieldComparer.FromMappableObject<PIMString, Merkmal>(nameof(PIMString.IDStringSet), Operator.Equal, nameof(Merkmal.StringSetID)),
                        OrderBy = OrderBy.FromMappableObject<PIMString>(nameof(PIMString.IDLand), SortDirection.Ascending, true),
                        Limit = new Limit(1)
                    },
                },
            };

            ISelectField t = null;
            // For example, shortcut "A1" and name "Rot" give "A1" for BaseText, "Rot" for
            // FirstLocaleOrBaseText and "A1-Rot" for MultipleStringSet.
            switch (format)
            {
                case MerkmalStringFormat.BaseText:
                    t = js;
                    break;
                case MerkmalStringFormat.FirstLocaleOrBaseText:
                    t = jd;
                    break;
                case MerkmalStringFormat.MultipleStringSet:
                    Concat concat = new Concat();
                    concat.Add(js);
                    concat.Add(new Text("-"));
                    concat.Add(jd);

                    t = concat;
                    break;
            }

            // Any enum value not handled above leaves t null and ends here with the format's name
            // in the exception.
            if (t == null)
                throw new System.NotSupportedException(format.ToString());

            // Limit 1 keeps the subquery to a single value when a row of T has several Merkmal of
            // this type.
            SubqueryField sf = new SubqueryField()
            {
                Select = new SelectBuilder()
                {
                    Fields = t,
                    From = JoinBuilder.FromMappableRelation<THasMerkmal, Merkmal>(Join.Inner),
                    Where = new AndWhere()
                    {
                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, typeID, true),
                        FieldComparer.FromMappableObject<T, THasMerkmal>(nameof(IDObject.ID), Operator.Equal, nameof(HasMerkmalBase.ForeignKey))
                    },
                    Limit = new Limit(1)
                },
                Alias = name
            };

            // An existing FieldCollection is extended in place. Any other field value is wrapped
            // together with sf in a new collection, keeping the earlier field first.
            if (sb.Fields is FieldCollection fields)
                fields.Add(sf);
            else
                sb.Fields = new FieldCollection(sb.Fields, sf);

            return sb;
        }

        public string Name { get; }
        public ExportCommand(string name)
        {
            Name = name;
        }

        public abstract SelectBuilder GetSelectBuilder();

        /// <summary>
        /// Converts each column to string in reader order, so the data matches the default header
        /// column for column.
        /// </summary>
        public virtual void GetDataLine(IDataReader reader, List<string> line)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                line.Add(reader[i].ChangeType<string>());
            }
        }

        public virtual void GetHeaderLine(IDataReader reader, List<string> line)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                line.Add(reader.GetName(i));
            }
        }

        /// <summary>
        /// The filename becomes the suggested save name with ".csv" added. Returning false makes
        /// ExportTool leave its selection loop.
        /// </summary>
        public virtual bool Prepare(out string filename)
        {
            filename = Name;
            return true;
        }
    }
}
