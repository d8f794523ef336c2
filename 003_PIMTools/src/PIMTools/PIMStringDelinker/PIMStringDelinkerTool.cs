/*
 * Gives each row that points at a shared string set its own copy, then deletes string sets that no
 * row points at. Execute lists four entity types, each with its ID property and the property
 * holding a string set ID. Delink and RemoveUnusedStringSets both get their sets from
 * GetFindDuplicateSelectBuilder, which counts references to each StringSet across all listed
 * tables and filters on that count. Copies are made by CopyPimStringsToNewStringSet, which adds a
 * new StringSet row and then its strings. Delink runs before the cleanup, and all database work
 * goes through PimTools.CurrentConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.Data.SQL;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data.SQL.Builder;
using MySqlConnector;

namespace de.BrileTia.PIM.Tools.PIMStringDelinker {
	class PIMStringDelinkerTool: ToolBase {
		public override string Name {
			get {
				return "PIMStringDelinker";
			}
		}

        public override bool RequiresDBConnection => true;

		class Duplicate : MappableObject {
			[MappableAttribute]
			public long Count { get; set; }
			[MappableAttribute]
			public long ID { get; set; }
		}

        public override bool Execute(bool isCommandLineStart, string[] args) {
            // Each entry names an entity type, its key property and its string set reference
            // property. Adding a table that references StringSet here makes both the duplicate
            // search and the unused search count it.
            StringSetInfo[] setInfos = new StringSetInfo[] {
                new StringSetInfo(typeof(DocumentType), nameof(DocumentType.ID), nameof(DocumentType.BezeichnungStringID)),
                new StringSetInfo(typeof(MerkmalType), nameof(MerkmalType.ID), nameof(MerkmalType.StringSetID)),
                new StringSetInfo(typeof(Merkmal), nameof(Merkmal.ID), nameof(Merkmal.StringSetID)),
                new StringSetInfo(typeof(Artikel), nameof(Artikel.ID), nameof(Artikel.BeschreibungStringID))
        };
            Delink(setInfos);
            RemoveUnusedStringSets(setInfos);
            return true;
        }

		private class StringSetInfo {
            public StringSetInfo(Type type, string idPropertyName, string stringSetPropertyName) {
                Type = type;
                IDPropertyName = idPropertyName;
                StringSetPropertyName = stringSetPropertyName;
            }

            public string IDPropertyName { get; }
            public string StringSetPropertyName { get; }
            public Type Type { get; }
        }

        private static void Delink(StringSetInfo[] setInfos) {
            List<StringSet> duplicates;
            Console.Write("Suche nach doppelten in ");
            // A set counts as a duplicate when its references summed over all listed tables exceed
            // 1. For example, one DocumentType row and two Artikel rows on the same set give
            // 1+0+0+2 = 3.
            duplicates = GetDuplicateStringSets(setInfos, Operator.GreaterThan, 1);
            Console.WriteLine(duplicates.Count.ToString() + " doppelte gefunden!");
            using(PimConsoleProgress progress = new PimConsoleProgress(duplicates)) {
                ParallelHelper.ExecureParallelOnDebugSerial(duplicates, item => {
                    progress.Increment();
                    // first is shared by all tables for this set, so only the first referencing
                    // row found, in setInfos order, keeps the original set. For the example above,
                    // the DocumentType row keeps it and each Artikel row gets a new set.
                    bool first = true;
                    foreach (StringSetInfo stringSet in setInfos) {
                        // Loads the ID and string set columns of every row in this table that
                        // references the duplicate set.
                        List<IDObject> ids = PimTools.CurrentConnection.SqlExecuteReader<List<IDObject>>(
                        new SelectBuilder() {
                            Fields = new FieldCollection() {
                            new Field(MappableObject.GetFieldByPropertyName(stringSet.Type, stringSet.IDPropertyName, true)),
                            new Field(MappableObject.GetFieldByPropertyName(stringSet.Type, stringSet.StringSetPropertyName, true))
                    },
                            From = new TableName(MappableObject.GetTableName(stringSet.Type)),
                            Where = new FieldValueComparer(MappableObject.GetFieldByPropertyName(stringSet.Type, stringSet.StringSetPropertyName), Operator.Equals, item.ID)
                        },
                        reader => {
                        List<IDObject> result = new List<IDObject>();
                        while (reader.Read()) {
                            // The entity type needs a parameterless constructor and must derive
                            // from IDObject for the creation and cast to succeed. Map fills the
                            // instance from the two selected columns.
                            IDObject obj = (IDObject)Activator.CreateInstance(stringSet.Type);
                            obj.Map(reader);
                            result.Add(obj);
                        }
                        return result;
                    });
                    foreach (IDObject obj in ids) {
                            if (first) {
                                first = false;
                            } else {
                                // A new copy is made for each extra row, so rows that are split
                                // off never share a copy with each other.
                                StringSet newSet = CopyPimStringsToNewStringSet(item);
                                // Repoints only this row, matched by its ID, to the new set.
                                PimTools.CurrentConnection.SqlExecuteNonQuery(new UpdateBuilder() {
                                    SetList = new KeyValuePair(MappableObject.GetFieldByPropertyName(stringSet.Type, stringSet.StringSetPropertyName, true), newSet.ID),
                                    TableName = new TableName(MappableObject.GetTableName(stringSet.Type)),
                                    Where = new FieldValueComparer(MappableObject.GetFieldByPropertyName(stringSet.Type, stringSet.IDPropertyName), Operator.Equals, obj.ID)
                                });
                            }
                        }
                    }
                });
            }
        }

        private static void RemoveUnusedStringSets(params StringSetInfo[] tables) {
            Console.WriteLine("Cleanup...");
			Console.Write("Suche nach leeren in ");
			// Reuses the count query with = 0 to find sets that none of the listed tables
			// reference. References from tables outside the list are not counted.
			List<StringSet> sets = GetDuplicateStringSets(tables, Operator.Equals, 0);
			Console.WriteLine($"{sets.Count} nicht verwendete gefunden!");
			// Returning early means no DELETE with an empty ID list is sent.
			if (sets.Count == 0)
				return;

			Console.WriteLine("Lösche...");
			// Deletes all found sets by ID in one statement.
			PimTools.CurrentConnection.SqlExecuteNonQuery(new DeleteBuilder() {
				TableName = TableName.FromMappableObject<StringSet>(), 
				Where = InBuilder<long>.CreateFromMappableObject<StringSet>(nameof(StringSet.ID), sets.Select(e => e.ID))
			});
        }

        private static StringSet CopyPimStringsToNewStringSet(StringSet oldSet) {
            StringSet newSet = new StringSet();
            // Inserts an empty StringSet first and takes the insert's return value as its ID.
            // CopyPimStrings needs that ID to repoint the strings.
            newSet.ID = PimTools.CurrentConnection.SqlExecuteNonQuery(newSet.ToInsertBuilder(false));
            CopyPimStrings(oldSet, newSet);
            return newSet;
        }

        private static void CopyPimStrings(StringSet oldSet, StringSet newSet) {
            var pimStrings = PimTools.CurrentConnection.SqlExecuteMapAll<List<PIMString>, PIMString>(
                new SelectBuilder() {
                    Fields = Field.All, 
                    From = TableName.FromMappableObject<PIMString>(), 
                    Where = FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDStringSet), Operator.Equals, oldSet.ID)
                });
            // Walks backwards so that RemoveAt does not shift entries not yet visited. For
            // example, with three strings where index 1 is blank, index 2 is relinked, index 1 is
            // removed, then index 0 is relinked.
            for(int i = pimStrings.Count - 1; i >= 0; i--) {
                if(string.IsNullOrWhiteSpace(pimStrings[i].Value)) {
                    pimStrings.RemoveAt(i);
                } else {
                    pimStrings[i].IDStringSet = newSet.ID;
                }
            }
            // Writes the remaining strings with the new set ID in one replace-insert.
            PimTools.CurrentConnection.SqlExecuteNonQuery(pimStrings.ToReplaceInsertBuilder());
        }

        private static List<StringSet> GetDuplicateStringSets(StringSetInfo[] tables, Operator havinOperator, int havingValue) {
            return PimTools.CurrentConnection.SqlExecuteMapAll<List<StringSet>, StringSet>(GetFindDuplicateSelectBuilder(tables, havinOperator, havingValue));
        }

        private static SelectBuilder GetFindDuplicateSelectBuilder(StringSetInfo[] tables, Operator havinOperator, int havingValue) {
            // Builds IFNULL(count in table 1, 0) + IFNULL(count in table 2, 0) + ... as a
            // left-nested sum. Each count is a subquery matched against the outer StringSet.ID.
            IFunction countFunction = null;
            foreach(StringSetInfo table in tables) {
                SelectBuilder count = new SelectBuilder() {
                    Fields = Count.All,
                    From = new TableName(MappableObject.GetTableName(table.Type)),
                    Where = new FieldComparer(MappableObject.GetFieldByPropertyName(table.Type, table.StringSetPropertyName, true), Operator.Equals, MappableObject.GetFieldByPropertyName<StringSet>(nameof(StringSet.ID), true))
                };
                // IfNull turns a missing subquery result into 0, so the sum stays numeric.
                IfNull ifNull = new IfNull() {
                    Field = count,
                    AltenativeValue = 0
                };
                if (countFunction != null) {
                    countFunction = new MultiFunction() {
                        Left = countFunction,
                        Operator = MathSymbol.Plus,
                        Right = ifNull
                    };
                } else {
                    countFunction = ifNull;
                }
				Console.Write(table.Type.Name);
				// Puts a comma between the type names on the console line, with none after the
				// last name.
				if (tables[tables.Length - 1] != table)
					Console.Write(", ");
            }
            Console.WriteLine();
			// The HAVING clause below refers to this alias, so the count column has to carry it.
			if (countFunction is IAlias alias)
				alias.Alias = "usesCount";
            // HAVING is used because it can refer to the select alias usesCount, which WHERE
            // cannot. The other selected columns are all StringSet columns.
            return new SelectBuilder() {
                Fields = new FieldCollection() { 
					countFunction,
					TableName.FromMappableObject<StringSet>()
                }, 
                From = TableName.FromMappableObject<StringSet>(),
                Having = new FieldValueComparer("usesCount", havinOperator, havingValue)
            };
        }
    }
}
