/*
 * For the GTIN selected in the parent view, lists each distinct raw data line with its format name
 * and how often it occurs, most frequent first, within the parent's date range. The query joins
 * missing-GTIN records with their data rows and left-joins enrichment results for format and date.
 * It then groups the rows and counts Daten per group into Count. After each load, the first
 * group's data line is selected, which feeds the detail view of that line.
 */
using System.Collections.ObjectModel;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.PIM.Objects.Exporting;
 using System;

namespace de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs
{
    internal class DataGroupViewModel : ListViewModel<FehlendeGTINDatenGroup, string>
    {
        public DataGroupViewModel(AnreicherungenAnzeigenMissingGTINsViewModel parent)
            : base()
        {
            MissingGtinsView = parent;
        }

        public AnreicherungenAnzeigenMissingGTINsViewModel MissingGtinsView { get; }

        /// <summary>
        /// MissingGtinsView.SelectedItem must be set, because its GTIN is read while the builder is
        /// built.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            // Groups by format name, GTIN and data reference, and counts Daten in each group. For
            // example, one line reported three times under the same format becomes one row with
            // Count 3. Sorting Count descending puts the most frequent line first.
            var sb = new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    Field.FromMappableObject<AnreicherungFehlendeGTINDaten, FehlendeGTINDatenGroup>(nameof(AnreicherungFehlendeGTINDaten.Daten), nameof(FehlendeGTINDatenGroup.Daten)),
                    Count.FromMappableObject<AnreicherungFehlendeGTINDaten>(nameof(AnreicherungFehlendeGTINDaten.Daten), MappableObject.GetFieldByPropertyName<FehlendeGTINDatenGroup>(nameof(FehlendeGTINDatenGroup.Count))),
                    Field.FromMappableObject<AnreicherungResult, FehlendeGTINDatenGroup>(nameof(AnreicherungResult.FormatName), nameof(FehlendeGTINDatenGroup.Format)),
                    Field.FromMappableObject<AnreicherungFehlendeGTIN, FehlendeGTINDatenGroup>(nameof(AnreicherungFehlendeGTIN.GTIN), nameof(FehlendeGTINDatenGroup.GTIN))
                },
                From = new JoinBuilder
                {
                    Left = JoinBuilder.FromMappableRelation<AnreicherungFehlendeGTIN, AnreicherungFehlendeGTINDaten>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<AnreicherungResult>(),

                    On = FieldComparer.FromMappableRelation<AnreicherungFehlendeGTIN, AnreicherungResult>()
                },
                /*
                 Bestimmte GTIN suchen
                 */
                Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), Operator.Equals, MissingGtinsView.SelectedItem.GTIN, true),
                Group = new GroupByCollection
                {
                    GroupBy.FromMappableObject<AnreicherungResult>(nameof(AnreicherungResult.FormatName), true),
                    GroupBy.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), true),
                    GroupBy.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.AnreicherungFehlendeGTINData), true)
                },
                OrderBy = new OrderBy(MappableObject.GetFieldByPropertyName<FehlendeGTINDatenGroup>(nameof(FehlendeGTINDatenGroup.Count)), SortDirection.Descending)
            };

            // Appends the parent's date-range condition on the result's Date to the same WHERE as
            // the GTIN filter.
            MissingGtinsView.DateRange.AddWhereBuilder<AnreicherungResult>(nameof(AnreicherungResult.Date), sb);

            return sb;
        }

        protected override void OnItemsChanged(ObservableCollection<FehlendeGTINDatenGroup> items)
        {
            base.OnItemsChanged(items);
            // An empty result leaves the current selection untouched.
            if (items.Count == 0) return;
            var item = items[0];
            // Selects the first group by its Daten text; given the descending Count order, that is
            // the most frequent line.
            this.SelectedValue = item.Daten;
            
        }

        protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb)
        {
            return null;
        }
    }
}
