/*
 * Models one supplier colour (Farbe plus LieferantID) as a selectable, bindable row that checks
 * the colour's format and lazily queries the database for statistics about it. Validate parses the
 * colour as digits, one space, then a lowercase name, and ErrorMessages caches the localized
 * errors it collects until Farbe changes. DifferentAssignments, NumberOfAssignedMerkmalen and
 * TopMerkmale each build an AsyncLazy query over the Artikel, ArtikelVariation, VariationsMerkmal
 * and Merkmal tables. The queries are filtered by this colour, this supplier and the Merkmal type
 * configured for AUSPRAEGUNG. LieferantID must be set before these getters return anything but
 * null.
 */
using de.BrileTia.UI;
using System.Collections.Generic;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;
using System.Collections.ObjectModel;
using de.BrileTia.PIM.Tools.XmlImport;
using System.Runtime.CompilerServices;
using de.BrileTia.PIM.Data.Database;
using de.BrileTia.PIM.Data.BulkImport;
using de.BrileTia.PIM.Data.XmlImport;
using System;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects.Artikelexport;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data.SQLBuilderHelper;
using System.Linq;
using de.BrileTia.Core.Mapper;
using System.ComponentModel;
using de.BrileTia.Core;
using System.Windows.Controls;
using de.BrileTia.UI.Result;
using de.BrileTia.PIM.Tools.Export;
using MySqlConnector;
using MahApps.Metro.IconPacks;
using MahApps.Metro.Controls;
using DB = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor.Objects
{
    /// <summary>
    /// Handels the grouping of different colors for a supplier
    /// </summary>
    class LieferanenfarbenBulkGruppe : MappableNotifyBase, ISelectableObject
    {
        /// <summary>
        /// A Merkmal row extended with how often it is assigned, filled by the TopMerkmale query.
        /// </summary>
        public class TopMerkmal: Merkmal
        {
            /// <summary>
            /// Receives the count column that TopMerkmale aliases to this property's field.
            /// </summary>
            [Mappable]
            public int Anzahl { get; set; }

            /// <summary>
            /// Prefixes the base text with the count, so a Merkmal used 3 times renders as "3:"
            /// followed by the base ToString.
            /// </summary>
            public override string ToString()
            {
                return this.Anzahl.ToString() + ":" + base.ToString();
            }
        }

        /// <summary>
        /// Lazy query results, created on first read once LieferantID has a value and then reused.
        /// </summary>
        private AsyncLazy<int?> _DifferentAssignments;
        /// <summary>
        /// Cached validation result; null means not yet computed or reset by a Farbe change.
        /// </summary>
        private ReadOnlyCollection<string> _ErrorMessages;
        private string _Farbe;
        private bool _IsSelected;
        private long? _LieferantID;
        private AsyncLazy<int?> _NumberOfAssignedMerkmalen;
        private AsyncLazy<List<TopMerkmal>> _TopMerkmale;
        private int _UsedCount;

        /// <summary>
        /// Parser states of Validate; each description is a localization key that AddErrorMessage
        /// inserts into the error text.
        /// </summary>
        enum Section
        {
            [LocalizedDescription("colorNumber")]
            Number,
            [LocalizedDescription("colorNumberSpace")]
            Space,
            [LocalizedDescription("colorNumberName")]
            String
        }

        /// <summary>
        /// Number of distinct Merkmal IDs of the configured type assigned to variations with this
        /// colour at this supplier; null while LieferantID is unset.
        /// </summary>
        public AsyncLazy<int?> DifferentAssignments
        {
            get
            {
                // Without a supplier no query is built and the getter returns null, so callers
                // must handle a null AsyncLazy.
                if (this._DifferentAssignments == null
                    && this.LieferantID.HasValue)
                {
                    this._DifferentAssignments = new AsyncLazy<int?>(() =>
                    {
                        // The inner select groups by MerkmalID so each Merkmal yields one row, and
                        // the outer COUNT counts those rows; MySQL requires the derived table to
                        // carry an alias, hence "tab".
                        return DB.SqlExecuteScalar<int?>(new SelectBuilder
                        {
                            Fields = Count.All,
                            From = new SubqueryField
                            {
                                Select = new SelectBuilder
                                {
                                    Fields = Field.FromMappableObject<VariationsMerkmal>(nameof(VariationsMerkmal.MerkmalID), true),
                                    From = new JoinBuilder
                                    {
                                        Left = new JoinBuilder
                                        {
                                            Left = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                                            Join = Join.InnerJoin,
                                            Right = TableName.FromMappableObject<VariationsMerkmal>(),
                                            On = FieldComparer.FromMappableRelation<VariationsMerkmal, ArtikelVariation>()
                                        },
                                        Join = Join.InnerJoin,
                                        Right = TableName.FromMappableObject<Merkmal>(),
                                        On = FieldComparer.FromMappableRelation<Merkmal, VariationsMerkmal>()

                                    },
                                    Where = new AndWhere()
                                    {
                                        FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equals, this.Farbe),
                                        FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, this.LieferantID),
                                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.AUSPRAEGUNG).TypeID)
                                    },
                                    Group = GroupBy.FromMappableObject<VariationsMerkmal>(nameof(VariationsMerkmal.MerkmalID), true)
                                },
                                Alias = "tab"
                            }
                        });
                    });
                }

                return _DifferentAssignments;
            }
        }

        /// <summary>
        /// Computed on first read by running Validate on the current Farbe; stays null while Farbe
        /// is null, which HasErrors reads as no errors.
        /// </summary>
        public ReadOnlyCollection<string> ErrorMessages
        {
            get
            {
                if (this._ErrorMessages == null
                    && this.Farbe != null)
                {
                    var errors = new List<string>();
                    Validate(this.Farbe, errors);
                    this._ErrorMessages = errors.AsReadOnly();
                }

                return _ErrorMessages;
            }

            // Raising both notifications makes bindings read ErrorMessages and HasErrors again,
            // which recomputes the list through the getter.
            private set
            {
                this._ErrorMessages = value;
                this.RaisePropertyChanged(nameof(ErrorMessages));
                this.RaisePropertyChanged(nameof(HasErrors));
            }
        }

        [Mappable]
        public string Farbe
        {
            get
            {
                return _Farbe;
            }

            set
            {
                this._Farbe = value;
                this.RaisePropertyChanged(nameof(Farbe));
                // Resets the cached errors so the next read validates the new colour.
                this.ErrorMessages = null;
            }
        }

        public bool HasErrors
        {
            get { return this.ErrorMessages != null && this.ErrorMessages.Count > 0; }
        }

        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                this._IsSelected = value;
                this.RaisePropertyChanged(nameof(IsSelected));
            }
        }

        [Mappable]
        public long? LieferantID
        {
            get
            {
                return this._LieferantID;
            }

            set
            {
                this._LieferantID = value;
                this.RaisePropertyChanged(nameof(LieferantID));
            }
        }

        /// <summary>
        /// Same joins and filter as DifferentAssignments but without grouping, so it counts every
        /// assignment row, including repeats of the same Merkmal.
        /// </summary>
        public AsyncLazy<int?> NumberOfAssignedMerkmalen
        {
            get
            {
                if (this._NumberOfAssignedMerkmalen == null
                    && this.LieferantID.HasValue)
                {
                    this._NumberOfAssignedMerkmalen = new AsyncLazy<int?>(() =>
                    {
                        return DB.SqlExecuteScalar<int?>(new SelectBuilder
                        {
                            Fields = Count.All,
                            From = new JoinBuilder
                            {
                                Left = new JoinBuilder
                                {
                                    Left = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                                    Join = Join.InnerJoin,
                                    Right = TableName.FromMappableObject<VariationsMerkmal>(),
                                    On = FieldComparer.FromMappableRelation<VariationsMerkmal, ArtikelVariation>()
                                },
                                Join = Join.InnerJoin,
                                Right = TableName.FromMappableObject<Merkmal>(),
                                On = FieldComparer.FromMappableRelation<Merkmal, VariationsMerkmal>()

                            },
                            Where = new AndWhere()
                            {
                                FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equals, this.Farbe),
                                FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, this.LieferantID),
                                FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.AUSPRAEGUNG).TypeID)
                            }
                        });
                    });
                }

                return _NumberOfAssignedMerkmalen;
            }
        }

        /// <summary>
        /// The Merkmale of the configured type used by variations with this colour and supplier,
        /// each with its usage count, most used first.
        /// </summary>
        public AsyncLazy<List<TopMerkmal>> TopMerkmale
        {
            get
            {
                if (this._TopMerkmale == null
                    && this.LieferantID.HasValue)
                {
                    this._TopMerkmale = new AsyncLazy<List<TopMerkmal>>(() =>
                    {
                        // Grouping by ID and counting per group fills Anzahl; ordering on that
                        // count field descending puts the most frequent Merkmal first.
                        var select = new SelectBuilder
                        {
                            Fields = new FieldCollection
                            {
                                TableName.FromMappableObject<TopMerkmal>(),
                                Count.FromMappableObject<TopMerkmal>(nameof(TopMerkmal.ID), MappableObject.GetFieldByPropertyName<TopMerkmal>(nameof(TopMerkmal.Anzahl), false))
                            },
                            From = new JoinBuilder
                            {
                                Left = new JoinBuilder
                                {
                                    Left = JoinBuilder.FromMappableRelation<Merkmal, VariationsMerkmal>(),
                                    Join = Join.InnerJoin,
                                    Right = TableName.FromMappableObject<ArtikelVariation>(),
                                    On = FieldComparer.FromMappableRelation<VariationsMerkmal, ArtikelVariation>()
                                },
                                Join = Join.InnerJoin,
                                Right = TableName.FromMappableObject<Artikel>(),
                                On = FieldComparer.FromMappableRelation<Artikel, ArtikelVariation>()

                            },
                            Where = new AndWhere()
                            {
                                FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, this.LieferantID),
                                FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equals, this.Farbe),
                                FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.AUSPRAEGUNG).TypeID)
                            },
                            Group = GroupBy.FromMappableObject<TopMerkmal>(nameof(TopMerkmal.ID), true),
                            OrderBy = new OrderBy(MappableObject.GetFieldByPropertyName<TopMerkmal>(nameof(TopMerkmal.Anzahl), false), SortDirection.Descending)
                        };
                        // Adds the Merkmal name text, looked up through StringSetID, to the
                        // selected fields so the mapped objects carry a name.
                        select.AddPimStringSelect<Merkmal>(nameof(Merkmal.StringSetID), nameof(Merkmal.NameString));
                        return DB.SqlExecuteMapAll<List<TopMerkmal>, TopMerkmal>(select);
                    });
                }

                return _TopMerkmale;
            }
        }

        [Mappable]
        public int UsedCount
        {
            get { return this._UsedCount; }
            set
            {
                this._UsedCount = value;
                this.RaisePropertyChanged(nameof(UsedCount));
            }
        }

        /// <summary>
        /// Builds one localized message from the expected section's description, the character
        /// position and the character found; (char)0 is passed when there is no character.
        /// </summary>
        static void AddErrorMessage(List<string> errors, int index, Section section, char actual)
        {
            var sectionString = section.GetDescription();
            var error = AppEx.AppFindString("excpectedXAtYButFoundZ", sectionString, index, actual);
            errors.Add(error);

        }


        /// <summary>
        /// Checks the pattern digits, one space, then lowercase letters, '/' or spaces; for example
        /// "12 rot" passes with no errors. Errors are appended instead of thrown, so one colour can
        /// produce several messages.
        /// </summary>
        static void Validate(string farbe, List<String> errors)
        {
            var digitFound = false;
            var actual = Section.Number;
            // An empty colour gives a single error at index 0 and skips the loop.
            if(farbe.Length == 0)
            {
                AddErrorMessage(errors, 0, actual, (char)0);
                return;
            }

            for(var i = 0; i < farbe.Length; i++)
            {
                var ch = farbe[i];
                switch (actual)
                {
                    // Leading non-digits are reported one by one and parsing stays in Number, so
                    // "a12 x" yields one error at index 0 and is otherwise accepted.
                    case Section.Number:
                        if (char.IsNumber(ch))
                        {
                            digitFound = true;
                            continue;
                        }
                        if(!digitFound)
                        {
                            AddErrorMessage(errors, i, actual, ch);
                            continue;
                        }
                        // After at least one digit, the first non-digit switches to Space;
                        // digitFound is reset for reuse in String, and i-- makes that same
                        // character be checked again as the separator.
                        digitFound = false;
                        actual = Section.Space;
                        i--;
                        break;
                    // Any character other than a space is reported and parsing stays in Space, so
                    // "12x" reports 'x' at index 2 and never reaches String.
                    case Section.Space:
                        if(ch != ' ')
                        {
                            AddErrorMessage(errors, i, actual, ch);
                        }
                        else
                        {
                            actual = Section.String;
                        }
                        break;
                    case Section.String:
                        // digitFound here only marks that the name part has at least one
                        // character; it is tested after the loop.
                        digitFound = true;
                        if('a' <= ch && ch <= 'z')
                        {
                            break;
                        }
                        // Uppercase letters, digits and other symbols in the name are errors, so
                        // "12 Rot" reports 'R' at index 3.
                        if(ch != '/'
                            && ch != ' ')
                        {
                            AddErrorMessage(errors, i, actual, ch);
                        }
                        break;
                }
            }

            // Ending in Number means no separator was reached, and ending in String with nothing
            // after the space means the name is empty. For "12" the error is at index 2 expecting
            // Space; for "12 " it is at index 3 expecting String.
            if(actual == Section.Number
                || (actual == Section.String && !digitFound))
            {
                AddErrorMessage(errors, farbe.Length, actual == Section.Number ? Section.Space : actual, (char)0);
            }
        }
    }
}
