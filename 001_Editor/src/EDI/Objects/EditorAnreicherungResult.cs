/*
 * Adds four counters to an enrichment result, each a PimLazy<int?> wrapping a COUNT(*) query
 * limited to this result's ID. The missing-GTIN counter reads the missing-GTIN table. The other
 * three read the variation-result table and filter by one result flag through
 * GetVariationCountSelectBuilder. Each counter is built on first read and then cached in its
 * field, and its query takes the value ID has at that moment, so ID should be set before any
 * counter is read.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor.Objects
{
    class EditorAnreicherungResult : AnreicherungResult
    {
        private PimLazy<int?> _CountGTINNichtGefunden;

        private PimLazy<int?> _CountMehrfachGefunden;

        private PimLazy<int?> _CountOhneBeschreibung;

        private PimLazy<int?> _CountOhneBild;

        public PimLazy<int?> CountGTINNichtGefunden
        {
            get
            {
                // Built only once, so later reads return the same wrapper even if ID changes
                // afterwards.
                if (_CountGTINNichtGefunden == null)
                {
                    _CountGTINNichtGefunden = new PimLazy<int?>(new SelectBuilder
                    {
                        Fields = Count.All,
                        From = TableName.FromMappableObject<AnreicherungFehlendeGTIN>(),
                        Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.AnreicherungID), Operator.Equal, ID, true)
                    });
                }

                return _CountGTINNichtGefunden;
            }
        }

        public PimLazy<int?> CountMehrfachGefunden
        {
            get
            {
                if (_CountMehrfachGefunden == null)
                {
                    _CountMehrfachGefunden = new PimLazy<int?>(GetVariationCountSelectBuilder(AnreicherungResultFlags.MehrfachGefunden));
                }

                return _CountMehrfachGefunden;
            }
        }

        public PimLazy<int?> CountOhneBeschreibung
        {
            get
            {
                if (_CountOhneBeschreibung == null)
                {
                    _CountOhneBeschreibung = new PimLazy<int?>(GetVariationCountSelectBuilder(AnreicherungResultFlags.OhneBeschreibung));
                }

                return _CountOhneBeschreibung;
            }
        }

        public PimLazy<int?> CountOhneBild
        {
            get
            {
                if (_CountOhneBild == null)
                {
                    _CountOhneBild = new PimLazy<int?>(GetVariationCountSelectBuilder(AnreicherungResultFlags.OhneBild));
                }

                return _CountOhneBild;
            }
        }

        /// <summary>
        /// Counts the variation results of this enrichment run. For a flag other than None, such as
        /// OhneBild, each row's ResultFlags is tested against that flag with a bitwise And.
        /// </summary>
        private SelectBuilder GetVariationCountSelectBuilder(AnreicherungResultFlags flags)
        {
            IWhereBuilder flagWhere = null;

            // With None, no flag condition is built and flagWhere stays null.
            if (flags != AnreicherungResultFlags.None)
            {
                flagWhere = HasFlag<AnreicherungResultFlags>.FromMappableObject<AnreicherungVariationsResult>(nameof(AnreicherungVariationsResult.ResultFlags), flags, BitOperator.And);
            }

            return new SelectBuilder
            {
                Fields = Count.All,
                From = TableName.FromMappableObject<AnreicherungVariationsResult>(),
                Where = new AndWhere
                {
                    FieldValueComparer.FromMappableObject<AnreicherungVariationsResult>(nameof(AnreicherungVariationsResult.AnreicherungID), Operator.Equal, ID, true),
                    flagWhere
                }
            };
        }
    }
}
