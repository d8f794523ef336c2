/*
 * Finds articles and variations that link to more than one Merkmal of the same MerkmalType, and
 * deletes the extra link rows. Execute loads every MerkmalType once and runs the same generic pass
 * twice: first for Artikel with ArtikelMerkmal, then for ArtikelVariation with VariationsMerkmal.
 * In each pass, FindDuplicates runs a single SELECT to get the candidate objects. RemoveDuplicate
 * then checks each candidate type by type, keeps one Merkmal per type and deletes the other links.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using static de.BrileTia.Data.MySqlConnector.MySqlHandler;
using static System.Console;

namespace de.BrileTia.PIM.Tools.RemoveDuplicateMerkamle
{
    class RemoveDuplicateMerkamleTool : ToolBase
    {
        public override string Name => "RemoveDuplicateMerkamle";
        public override UserRole MinUserRole => UserRole.Admin;

        public override bool RequiresDBConnection => true;

        public override bool RequiresUser => true;
        public override string ShortInfo => "Entfernt doppelte Merkmale. (Das erste nicht leere Merkmal wird nicht gelöscht.)";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            // The type list is read once here and used by both passes, so the type set stays the
            // same for the whole run.
            List<MerkmalType> types = GetAllTypes();
            RemoveDuplicate<Artikel, ArtikelMerkmal>(types);
            RemoveDuplicate<ArtikelVariation, VariationsMerkmal>(types);
            return true;
        }
        /// <summary>
        /// Selects T's table columns plus one aliased subquery per type. Each subquery counts the
        /// joined link and Merkmal rows whose MerkmalTypeID matches that type and whose ForeignKey
        /// equals the outer row's ID. The OR'ed HAVING keeps rows where any of these counts is
        /// above 1. For example, with types 3 and 7, a row with anzid3 = 2 and anzid7 = 1 is
        /// returned.
        /// </summary>
        private static List<T> FindDuplicates<T, THasMerkmalBase>(IEnumerable<MerkmalType> types)
                   where T : IDObject, new() where THasMerkmalBase : HasMerkmalBase
        {
            FieldCollection fields = new FieldCollection();
            fields.Add(TableName.FromMappableObject<T>());

            OrWhere orWhere = new OrWhere();
            SelectBuilder selectBuilder = new SelectBuilder() { Fields = fields, From = TableName.FromMappableObject<T>(), Having = orWhere };

            foreach (MerkmalType merkmalType in types)
            {
                // Builds the alias from the type ID, so type 7 gives anzid7. The HAVING condition
                // below refers to this alias, and MySQL allows select-list aliases in HAVING but
                // not in WHERE.
                string fieldName = "anzid" + merkmalType.ID.ToString();

                fields.Add(new SubqueryField()
                {
                    Select = new SelectBuilder()
                    {
                        Fields = Count.All,
                        From = JoinBuilder.FromMappableRelation<THasMerkmalBase, Merkmal>(Join.Inner),
                        Where = new AndWhere()
                        {
                            FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, merkmalType.ID),
                            FieldComparer.FromMappableObject<THasMerkmalBase, T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, nameof(IDObject.ID))
                        }
                    },

                    Alias = fieldName,
                });

                orWhere.Add(new FieldValueComparer(fieldName, Operator.GreaterThan, 1));
            }

            return SqlExecuteMapAll<List<T>, T>(selectBuilder);
        }

        private static List<MerkmalType> GetAllTypes()
        {
            WriteLine("Lade Merkmaltypen...");
            return SqlExecuteMapAll<List<MerkmalType>, MerkmalType>(new SelectBuilder()
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<MerkmalType>()
            });
        }

        private static void RemoveDuplicate<T, THasMerkmalBase>(IEnumerable<MerkmalType> types)
            where T : IDObject, new() where THasMerkmalBase : HasMerkmalBase
        {
            WriteLine();
            WriteLine($"Suche dopplete {typeof(THasMerkmalBase).Name}e...");

            // Each returned item has duplicates of at least one type, but not necessarily of every
            // type, so the loop below checks all types again.
            List<T> items = FindDuplicates<T, THasMerkmalBase>(types);

            // Returns early when nothing is found, so no progress display is created for an empty
            // list.
            if (items.Count == 0)
            {
                WriteLine("Keine doppelten Gefunen!");
                return;
            }

            WriteLine($"{items.Count} {typeof(T).Name} mit doppelten Merkmalen gefunden.");
            WriteLine("Lösche...");

            using (PimConsoleProgress progress = new PimConsoleProgress(items))
            {
                // The callback may run on several items at once, so it only touches its own item
                // and the shared progress counter.
                ParallelHelper.ExecureParallelOnDebugSerial(items, item =>
                {
                    progress.Increment();
                    foreach (MerkmalType type in types)
                    {
                        SelectBuilder selectBuilder = new SelectBuilder()
                        {
                            Fields = TableName.FromMappableObject<Merkmal>(),

                            From = JoinBuilder.FromMappableRelation<THasMerkmalBase, Merkmal>(Join.Inner),

                            Where = new AndWhere()
                            {
                                FieldValueComparer.FromMappableObject<THasMerkmalBase>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, item.ID),
                                FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, type.ID)
                            }
                        };

                        // Loads the Merkmale of the current type that are linked to this item.
                        List<Merkmal> merkmalList = SqlExecuteMapAll<List<Merkmal>, Merkmal>(selectBuilder);

                        if (merkmalList.Count > 1)
                        {
                            bool removedNonEmpty = false;
                            // Picks the first non-empty Merkmal to keep. The break right after
                            // Remove is needed, because changing the list inside this foreach
                            // would throw on the next iteration.
                            foreach (Merkmal nonEmptyMerkmal in merkmalList)
                            {
                                if (!nonEmptyMerkmal.IsEmpty)
                                {
                                    merkmalList.Remove(nonEmptyMerkmal);
                                    removedNonEmpty = true;
                                    break;
                                }
                            }

                            // If every Merkmal is empty, the first one is kept. For example, with
                            // [empty A, filled B, empty C], B is kept and A and C are deleted;
                            // with [empty A, empty C], A is kept.
                            if (!removedNonEmpty)
                            {
                                merkmalList.RemoveAt(0);
                            }

                            // Deletes all remaining entries with one DELETE on the link table. It
                            // uses an OR of (ForeignKey = item AND MerkmalID = x) terms, so only
                            // link rows are removed, not the Merkmal rows themselves.
                            OrWhere orWhere = new OrWhere();
                            DeleteBuilder deleteBuilder = new DeleteBuilder() { TableName = TableName.FromMappableObject<THasMerkmalBase>(), Where = orWhere };

                            foreach (Merkmal merkmal in merkmalList)
                            {
                                orWhere.Add(new AndWhere()
                                {
                                    FieldValueComparer.FromMappableObject<THasMerkmalBase>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, item.ID),
                                    FieldValueComparer.FromMappableObject<THasMerkmalBase>(nameof(HasMerkmalBase.MerkmalID), Operator.Equals, merkmal.ID)
                                });
                            }

                            if (orWhere.Count > 0)
                            {
                                SqlExecuteNonQuery(deleteBuilder);
                            }
                        }
                    }
                });
            }
        }
    }
}
