/*
 * Feeds a database info screen with build and connection details and lists of row counts:
 * suppliers, languages, articles and variations (total plus one per rating), and one per
 * characteristic type. Each list is built on first read and cached. Every count element runs its
 * COUNT query on a background task the first time Count is read, returns null until then, and
 * raises a property change when the value arrives so bindings refresh. Subclasses only differ in
 * the SelectBuilder they supply: a whole table, one characteristic type, or a rating-filtered
 * subquery.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    public class DBInfoControlViewModel : NotifyBase
    {
        #region Private Fields

        /// <summary>
        /// Cached lists are filled by RatableListGet on first access and null until then.
        /// </summary>
        private List<ICount> _Artikel;

        private List<ICount> _ArtikelVariationen;

        private List<ICount> _Counts;

        /// <summary>
        /// Built once from the supported characteristic types and sorted by name.
        /// </summary>
        private List<MerkmalCountElement> _Merkmale;

        #endregion Private Fields

        #region Public Properties

        public List<ICount> Artikel
        {
            get
            {
                return RatableListGet<Artikel>(ref _Artikel);
            }
        }

        public List<ICount> ArtikelVariationen
        {
            get
            {
                return RatableListGet<ArtikelVariation>(ref _ArtikelVariationen);
            }
        }

        public DateTime BuildDate => App.BuildDate;

        public string BuildString => App.BuildString;

        public List<ICount> Counts
        {
            get
            {
                if (_Counts is null)
                {
                    _Counts = new List<ICount>()
                    {
                        new CountElement<Lieferant>("Lieferanten"),
                        new CountElement<Land>("Sprachen"),
                    };
                }
                return _Counts;
            }
        }

        public int DBConnectionCount => App.CurrentSettings.DBConnectionCount;
        public string DBDatabase => App.CurrentSettings.ConnectionPoint.MySQLSettings.Database;

        public List<MerkmalCountElement> Merkmale
        {
            get
            {
                if (_Merkmale is null)
                {
                    _Merkmale = new List<MerkmalCountElement>();
                    foreach (var type in Settings.SupportedMMTypes)
                    {
                        _Merkmale.Add(new MerkmalCountElement(type));
                    }

                    // Sorting uses the enum names; OnLoad may later replace a name with a
                    // localized one, but the list is not sorted again.
                    _Merkmale = [.. _Merkmale.OrderBy(e => e.Name)];
                }
                return _Merkmale;
            }
        }

        /// <summary>
        /// The field is passed by ref so the caller's cache is set on the first call. The result is
        /// a "Gesamt" element for the whole table followed by one rating element per entry in
        /// Rating.Strings, in that order.
        /// </summary>
        private static List<ICount> RatableListGet<T>(ref List<ICount> l) where T : RatableIDAddedChangedObject
        {
            if (l is null)
            {
                l = new List<ICount>()
                {
                    new CountElement<T>("Gesamt"),
                };
                foreach (var rating in Rating.Strings)
                {
                    l.Add(new RatingCountElement<T>(rating));
                }
            }
            return l;
        }

        #endregion Public Properties

        #region Public Classes

        /// <summary>
        /// Base for the count rows; holds the lazy load state shared by all subclasses.
        /// </summary>
        public abstract class CountElement : NotifyBase, ICount
        {
            #region Private Fields

            private int? _Count;

            /// <summary>
            /// Set once a load finished, successfully or not, so a query runs at most once per
            /// element.
            /// </summary>
            private bool loaded;

            private bool _IsLoading;

            #endregion Private Fields

            #region Public Properties

            public int? Count
            {
                get
                {
                    // Both flags must be clear: loaded stops a rerun after a finished load,
                    // IsLoading stops a second task while one runs.
                    if (!loaded && !IsLoading)
                    {
                        IsLoading = true;
                        Task.Run(() => 
                        {
                            try
                            {
                                // OnLoad runs on the worker before the count query, so subclasses
                                // can do extra database work there.
                                OnLoad();
                                var builder = GetCountSelectBuilder();
                                // Fields is overwritten with COUNT over all rows, so subclasses
                                // only need to set From and Where.
                                builder.Fields = de.BrileTia.Data.SQL.Builder.Count.All;
                                // Going through the setter raises the change notification that
                                // updates the binding.
                                Count = SqlExecuteScalar<int?>(builder);
                                loaded = true;
                                IsLoading = false;
                            }
                            catch (Exception)
                            {
                                // A failed load is not retried; Count stays null and the
                                // notification lets the binding see that loading ended.
                                loaded = true;
                                IsLoading = false;
                                RaisePropertyChanged(nameof(Count));
                            }
                        });
                    }
                    // Returns null, or the earlier value, while the background task is still
                    // running.
                    return _Count;
                }
                set
                {
                    _Count = value;
                    RaisePropertyChanged(nameof(Count));
                }
            }

            public bool IsLoading
            {
                get
                {
                    return _IsLoading;
                }
                private set
                {
                    _IsLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }

            public abstract string Name { get; }

            #endregion Public Properties

            #region Protected Methods

            protected abstract SelectBuilder GetCountSelectBuilder();

            protected virtual void OnLoad()
            {
            }

            #endregion Protected Methods
        }

        /// <summary>
        /// Counts every row of T's table.
        /// </summary>
        public class CountElement<T> : CountElement where T : MappableObject
        {
            #region Public Constructors

            public CountElement() : this(null)
            {
            }

            public CountElement(string name)
            {
                if (name is null)
                {
                    // Every "Base" is removed from the type name, so a type named
                    // ArtikelVariationBase shows as "ArtikelVariation".
                    Name = typeof(T).Name.Replace("Base", "");
                }
                else
                {
                    Name = name;
                }
            }

            public override string Name { get; }

            #endregion Public Constructors

            #region Protected Methods

            protected override SelectBuilder GetCountSelectBuilder()
            {
                return new SelectBuilder()
                {
                    From = TableName.FromMappableObject<T>(),
                };
            }

            #endregion Protected Methods
        }

        /// <summary>
        /// Counts the characteristics of one configured characteristic type.
        /// </summary>
        public class MerkmalCountElement : CountElement
        {
            #region Private Fields

            private string _Name;

            #endregion Private Fields

            #region Public Constructors

            public MerkmalCountElement(MERKMALTYPE type)
            {
                Type = type;
                _Name = type.ToString();
            }

            #endregion Public Constructors

            #region Public Properties

            public override string Name => _Name;

            public MERKMALTYPE Type { get; }

            #endregion Public Properties

            #region Protected Methods

            protected override SelectBuilder GetCountSelectBuilder()
            {
                // The type ID comes from the current settings mapping for this type.
                var cz = App.CurrentSettings.GetMerkmalZuweisung(Type);
                return new SelectBuilder()
                {
                    From = TableName.FromMappableObject<Merkmal>(),
                    Where = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.EqualTo, cz.TypeID)
                };
            }

            /// <summary>
            /// Replaces the enum text with the type's string from its string set when that lookup
            /// returns a non-blank value; otherwise the enum name stays.
            /// </summary>
            protected override void OnLoad()
            {
                var sb = new SelectBuilder()
                {
                    From = TableName.FromMappableObject<MerkmalType>(),
                    Where = FieldValueComparer.FromMappableObject<MerkmalType>(nameof(MerkmalType.ID), Operator.EqualTo, App.CurrentSettings.GetMerkmalZuweisung(Type).TypeID)
                };
                string name = SqlExecuteScalar<string>(sb.AddPimStringSelect<MerkmalType>(nameof(MerkmalType.StringSetID), nameof(MerkmalType.DefaultPimString)));
                if (!string.IsNullOrWhiteSpace(name))
                {
                    _Name = name;
                    RaisePropertyChanged(nameof(Name));
                }
            }
            #endregion Protected Methods
        }

        /// <summary>
        /// Counts rows of T that carry one rating letter; Name shows the letter.
        /// </summary>
        public class RatingCountElement<T> : CountElement<T> where T : RatableIDAddedChangedObject
        {
            #region Public Constructors

            public RatingCountElement(string letter)
            {
                Letter = letter;
            }

            #endregion Public Constructors

            #region Public Properties

            public string Letter { get; }
            public override string Name => Letter;
            #endregion Public Properties

            #region Protected Methods

            /// <summary>
            /// The rating-filtered select of the base table is wrapped as a subquery aliased "tab",
            /// so the COUNT set in Count runs over the filtered rows only.
            /// </summary>
            protected override SelectBuilder GetCountSelectBuilder()
            {
                return new SelectBuilder()
                {
                    From = new SubqueryField()
                    {
                        Select = base.GetCountSelectBuilder().AddRatingFilter<T>(Letter),
                        Alias = "tab",
                    }
                };
            }

            #endregion Protected Methods
        }

        #endregion Public Classes

        /// <summary>
        /// Common view of all count rows for list bindings.
        /// </summary>
        public interface ICount
        {
            int? Count { get; set; }

            bool IsLoading { get; }
        }
    }
}
