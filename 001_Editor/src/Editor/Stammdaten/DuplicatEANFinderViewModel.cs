/*
 * Specialises the duplicate finder to group article variations by GTIN, with an optional GTIN
 * filter that narrows the extra where clause.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Info;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class DuplicatEANFinderViewModel : DuplicatFinderViewModel
    {
        private long? _GTINFilter;


        public long? GTINFilter { get => _GTINFilter;
            set
            {
                _GTINFilter = value;
                this.RaisePropertyChanged();
                // Clearing Items drops the loaded result whenever the filter changes, so rows from
                // the old filter are not shown.
                this.Items = null;
            }
        }

        internal override string GroupByPropertyName
        {
            get
            {
                return nameof(ArtikelVariation.GTIN);
            }
        }

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // Wraps the base condition in an AndWhere so the GTIN condition is added to it rather
            // than replacing it; with no filter only the base condition remains.
            AndWhere where = new AndWhere( base.GetAdditionalWhere());
            if (GTINFilter != null)
            {
                where.Add(LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), GTINFilter.ToString(), true));
            }
            return where;
        }
    }
}
