/*
 * Repairs the name, main-picture flag and sort index of the VariationPicture rows through a fixed
 * chain of bulk database updates. Execute can first clear the "OHNE NAME!" marker. It then clears
 * names that equal the variation's GTIN, promotes unnamed pictures to main picture, and demotes
 * all but one main picture per variation. Next it marks the remaining unnamed non-main pictures
 * and finally reassigns Index by name. Each step reads the state the previous one left, so the
 * order in Execute matters. Every write goes through Update, which with a "dryrun" argument only
 * counts the matching rows instead of changing them.
 */
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using DBConnection = de.BrileTia.Data.MySqlConnector.MySqlHandler;

namespace de.BrileTia.PIM.Tools.ImageSortingFixer
{
    class ImageSortingFixerTool : ToolBase
    {
        /// <summary>
        /// Written into Name of unnamed non-main pictures by
        /// SetzteNamenBeiNichtHauptBildernOhneNamen; ResetOhneName matches exactly this value to
        /// turn them back into unnamed pictures.
        /// </summary>
        public const string OhneNameString = "OHNE NAME!";

        public override UserRole MinUserRole => UserRole.Admin;

        public override string Name => "ImageSortingFixer";

        public override bool RequiresDBConnection => true;

        public override bool RequiresUser => true;

        /// <summary>
        /// In an interactive start the user is asked whether to reset the marker. A command-line
        /// start resets only when the "reset" argument is present. The repair steps run in both
        /// cases, and the method returns true in every path.
        /// </summary>
        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            if (!isCommandLineStart)
            {
                Console.Write("Bilder 'OHNE NAME!' zurücksetzten? (j = ja; andere = nein) ");

                // The || short-circuits, so with a "reset" argument no key is read.
                // Console.ReadKey echoes the pressed key without a newline.
                if (CommandLineArgument.ContainsKey("reset") || Console.ReadKey().Key == ConsoleKey.J)
                {
                    ResetOhneName();
                }
                else
                {
                    Console.WriteLine();
                    Console.WriteLine();
                }
            }
            else if (CommandLineArgument.ContainsKey("reset"))
            {
                ResetOhneName();
            }

            // Runs first so that pictures whose name was a GTIN are already unnamed when the next
            // step promotes unnamed pictures.
            EntferneGTINNamen();

            OhneNameAlsHauptbild();

            // Must follow OhneNameAlsHauptbild, because that step can give one variation several
            // main pictures.
            EntferneDoppelteHauptbilder();

            // Runs after the duplicate removal, so it catches unnamed pictures that were just
            // demoted again.
            SetzteNamenBeiNichtHauptBildernOhneNamen();

            IndexNeuErstellen();

            return true;
        }

        /// <summary>
        /// Groups the main pictures by ForeignKey in Index order. In every group with more than one
        /// entry it keeps the first unnamed picture, or else the one with the lowest Index, and
        /// clears IstHauptbild on the rest. Example: A(Index 0, "O1"), B(Index 5, null), C(Index
        /// int.MaxValue, null) keeps B and demotes A and C.
        /// </summary>
        private static void EntferneDoppelteHauptbilder()
        {
            Console.WriteLine("Rufe Hauptbilder ab...");
            SelectBuilder sb = new SelectBuilder()
            {
                Fields = FieldCollection.FromMappableObject<VariationPicture>("ID", nameof(VariationPicture.ForeignKey), nameof(VariationPicture.Name)),
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, true),
                OrderBy = OrderBy.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index))
            };

            Dictionary<long, List<VariationPicture>> pics = new Dictionary<long, List<VariationPicture>>();

            // The callback returns true for each row, collecting every selected picture into the
            // list of its ForeignKey.
            DBConnection.SqlExecuteMap<VariationPicture>(sb, pic =>
            {
                if (!pics.TryGetValue(pic.ForeignKey.Value, out List<VariationPicture> l))
                {
                    l = new List<VariationPicture>();
                    pics.Add(pic.ForeignKey.Value, l);
                }

                l.Add(pic);

                return true;
            });

            Console.WriteLine("Suche doppelte Hauptbilder...");
            List<long> toReset = new List<long>();
            foreach (var kvp in pics)
            {
                // Each list has at least one entry, so this is the duplicate case.
                if (kvp.Value.Count != 1)
                {
                    VariationPicture first = null;

                    foreach (var p in kvp.Value)
                    {
                        if (string.IsNullOrEmpty(p.Name))
                        {
                            first = p;
                            break;
                        }
                    }

                    // No unnamed picture was found; because of the OrderBy, element 0 has the
                    // lowest Index.
                    if (first == null)
                    {
                        first = kvp.Value[0];
                    }

                    foreach (var pic in kvp.Value)
                    {
                        if (pic.ID != first.ID)
                        {
                            toReset.Add(pic.ID);
                        }
                    }
                }
            }
            Console.WriteLine($"{toReset.Count} Doppelte Bilder.");

            Console.WriteLine("Entferne Bilder als Hauptbild...");
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), false),
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = InBuilder<long>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.ID), toReset)
            };

            Update(ub);
        }

        /// <summary>
        /// Selects the picture columns of a right join between variations and their pictures,
        /// keeping rows where the variation's GTIN equals the picture's Name. Those pictures get
        /// Name null and Index 0.
        /// </summary>
        private static void EntferneGTINNamen()
        {
            Console.WriteLine("Suche Bilder mit GTIN als Namen...");
            var pics = DBConnection.SqlExecuteMapAll<List<VariationPicture>, VariationPicture>(new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<VariationPicture>(),
                From = JoinBuilder.FromMappableRelation<ArtikelVariation, VariationPicture>(Join.Right),
                Where = FieldComparer.FromMappableObject<ArtikelVariation, VariationPicture>(nameof(ArtikelVariation.GTIN), Operator.Equal, nameof(VariationPicture.Name))
            });

            Console.WriteLine($"{pics.Count} Bilder gefunden.");

            Console.WriteLine("Ändere Namen...");
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = new KeyValuePairCollection
                {
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), null),
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), 0)
                },
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = InBuilder<long>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.ID), pics.Select(p => p.ID))
            };

            Update(ub);
        }

        /// <summary>
        /// Makes every unnamed non-main picture a main picture. Index int.MaxValue makes these rows
        /// sort after the existing main pictures in EntferneDoppelteHauptbilder, so an older main
        /// picture with a lower Index wins when both are unnamed.
        /// </summary>
        private static void OhneNameAlsHauptbild()
        {
            Console.WriteLine("Setzte Bilder ohne Namen als Hauptbild...");
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = new KeyValuePairCollection()
                {
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), int.MaxValue),
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), true)
                },
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = new AndWhere()
                {
                    IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), not: false),
                    FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, false)
                }
            };

            Update(ub);
        }

        /// <summary>
        /// Sets Name back to null wherever it holds the marker, so these pictures count as unnamed
        /// again in the later steps.
        /// </summary>
        private static void ResetOhneName()
        {
            Console.WriteLine("Ändere Namen...");
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), null),
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), Operator.Equal, OhneNameString)
            };

            Update(ub);
        }

        /// <summary>
        /// In dry-run mode a COUNT(*) runs on the same table and WHERE clause and the SET list is
        /// ignored. The printed number is then the matching rows, and later steps see unchanged
        /// data. Otherwise it is the count returned by SqlExecuteNonQuery.
        /// </summary>
        private static void Update(UpdateBuilder ub)
        {
            long rows;
            if (CommandLineArgument.ContainsKey("dryrun"))
            {
                rows = DBConnection.SqlExecuteScalar<long>(new SelectBuilder
                {
                    Fields = Count.All,
                    From = ub.TableName as IFromBuilder,
                    Where = ub.Where,
                });
            } else
            {
                rows = DBConnection.SqlExecuteNonQuery(ub);
            }

            Console.WriteLine($"{rows} Bilder geändert!");
            Console.WriteLine();
        }

        /// <summary>
        /// For the letter at position i, the names letter+0 to letter+99 get Index i. Example:
        /// "S12" gives Index 2. Only non-main pictures whose Index is not yet the target are
        /// updated, so the printed count covers actual changes. Every other non-main picture gets
        /// Index namen.Length (7).
        /// </summary>
        private void IndexNeuErstellen()
        {
            string[] namen = new[] { "O", "H", "S", "U", "T", "F", "D" };
            // The negated list starts empty and collects all 700 generated names in the loop; it
            // is only used after the loop, once it is complete.
            var notName = InBuilder<string>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.Name), new string[0]);
            notName.IsNot = true;

            for (int i = 0; i < namen.Length; i++)
            {
                Console.WriteLine("Setze Bilder mit Namen '" + namen[i] + "' auf Index " + i.ToString());
                var names = InBuilder<string>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.Name), new string[0]);
                // Numbers are appended without padding, so "O5" is included but "O05" is not.
                for (int j = 0; j < 100; j++)
                {
                    string name = (namen[i] + j);
                    names.Add(name);
                    notName.Add(name);
                }

                UpdateBuilder ub = new UpdateBuilder()
                {
                    SetList = KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), i),
                    TableName = TableName.FromMappableObject<VariationPicture>(),
                    Where = new AndWhere()
                    {
                        names,
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, false),
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), Operator.NotEquals, i)
                    }
                };

                Update(ub);
            }

            Console.WriteLine("Ändere Index anderer Bilder...");
            // This also covers pictures carrying the marker, since it is not among the generated
            // names. Their Index of int.MinValue is therefore replaced with namen.Length here.
            UpdateBuilder ub2 = new UpdateBuilder()
            {
                SetList = KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), namen.Length),
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = new AndWhere()
                {
                    notName,
                    FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, false),
                    FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), Operator.NotEquals, namen.Length)
                }
            };

            Update(ub2);
        }

        /// <summary>
        /// Collects the IDs of unnamed non-main pictures, then gives them the marker name and Index
        /// int.MinValue.
        /// </summary>
        private void SetzteNamenBeiNichtHauptBildernOhneNamen()
        {
            Console.WriteLine("Suche Bulder ohne Namen, welche keine Hauptbilder sind...");
            SelectBuilder sb = new SelectBuilder()
            {
                Fields = Field.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID)),
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = new AndWhere()
                {
                    IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), not: false),
                    FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.IstHauptbild), Operator.Equal, false)
                }
            };

            // Only the ID field is selected, so the mapped objects carry nothing but their ID.
            var ids = DBConnection.SqlExecuteMapAll<List<VariationPicture>, VariationPicture>(sb);
            Console.WriteLine($"{ids.Count} Bilder gefunden.");

            Console.WriteLine("Ändere Namen...");
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = new KeyValuePairCollection
                {
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), OhneNameString),
                    KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.Index), int.MinValue)
                },
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = InBuilder<long>.CreateFromMappableObject<VariationPicture>(nameof(VariationPicture.ID), ids.Select(p => p.ID))
            };
            Update(ub);
        }
    }
}
