/*
 * Maps one row of the AnreicherungFehlendeGTIN table. Each row records one GTIN of a run that was
 * not found, together with its input line. AnreicherungID and GTIN together form the primary key.
 * The line is held either inline in Daten or through the nullable reference to an
 * AnreicherungFehlendeGTINDaten row.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Eine GTIN, die bei einer Anreicherung nicht im PIM gefunden wurde, mit der Zeile der Eingabedatei (<see cref="Daten"/>; neuer: in <see cref="AnreicherungFehlendeGTINDaten"/>).</summary>
    [TableName("AnreicherungFehlendeGTIN")]
    public class AnreicherungFehlendeGTIN : MappableNotifyBase
    {
        private long? _AnreicherungFehlendeGTINData;
        private long _AnreicherungID;
        private string _Daten;
        private long _GTIN;

        /// <summary>
        /// Part of the composite key, so the same GTIN can be recorded once per run but appear in
        /// many runs.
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

        /// <summary>
        /// Held as long, so leading zeros of a GTIN text are not kept. The Relation points at
        /// ArtikelVariationBase.GTIN, not at a variation ID.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(ArtikelVariationBase), nameof(ArtikelVariationBase.GTIN))]
        public long GTIN
        {
            get { return _GTIN; }
            set
            {
                _GTIN = value;
                RaisePropertyChanged(nameof(GTIN));
            }
        }

        [Mappable]
        public string Daten
        {
            get { return _Daten; }
            set
            {
                _Daten = value;
                RaisePropertyChanged(nameof(Daten));
            }
        }

        /// <summary>
        /// Nullable, so a row may have no linked data row.
        /// </summary>
        [Mappable]
        [Relation(typeof(AnreicherungFehlendeGTINDaten), nameof(AnreicherungFehlendeGTINDaten.ID))]
        public long? AnreicherungFehlendeGTINData
        {
            get { return _AnreicherungFehlendeGTINData; }
            set
            {
                _AnreicherungFehlendeGTINData = value;
                RaisePropertyChanged(nameof(AnreicherungFehlendeGTINData));
            }
        }
    }
}
