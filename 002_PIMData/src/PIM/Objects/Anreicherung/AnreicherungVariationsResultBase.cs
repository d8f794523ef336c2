/*
 * Maps one row of the AnreicherungVariationsResult table, one variation found in one enrichment
 * run. AnreicherungID and ArtikelVariationID together form the primary key. ResultFlags holds the
 * issues found for that variation.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Eine bei einer Anreicherung gefundene Variation mit den Auffälligkeiten (<see cref="AnreicherungResultFlags"/>): die Spalten der Tabelle.</summary>
    [TableName("AnreicherungVariationsResult")]
    public class AnreicherungVariationsResultBase : MappableNotifyBase
    {
        private long _AnreicherungID;
        private long _ArtikelVariationID;
        private AnreicherungResultFlags _ResultFlags;

        /// <summary>
        /// With ArtikelVariationID, it forms the key, so a variation has at most one row per run.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(AnreicherungResult), nameof(AnreicherungResult.ID))]
        public long AnreicherungID
        {
            get { return _AnreicherungID; }
            set
            {
                _AnreicherungID = value;
                RaisePropertyChanged(nameof(AnreicherungID));
            }
        }

        [Mappable]
        [PrimaryKey]
        [Relation(typeof(ArtikelVariationBase), nameof(ArtikelVariationBase.ID))]
        public long ArtikelVariationID
        {
            get { return _ArtikelVariationID; }
            set
            {
                _ArtikelVariationID = value;
                RaisePropertyChanged(nameof(ArtikelVariationID));
            }
        }

        /// <summary>
        /// Flags can combine: 6 means OhneBeschreibung and OhneBild, and 0 (None) means no issue
        /// was found. A variation found more than once is recorded by MehrfachGefunden in this same
        /// row, not by a second row.
        /// </summary>
        [Mappable]
        public AnreicherungResultFlags ResultFlags
        {
            get { return _ResultFlags; }
            set
            {
                _ResultFlags = value;
                RaisePropertyChanged(nameof(ResultFlags));
            }
        }
    }
}
