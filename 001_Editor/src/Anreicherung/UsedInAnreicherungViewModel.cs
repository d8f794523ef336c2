/*
 * Lists the enrichment results, with the user name joined in, that involve the GTIN selected in
 * the parent missing-GTINs view, limited to the parent's date range. GetSelelectBuilder builds the
 * query from the parent's current state each time it is called. The parent must therefore have a
 * selected item before this list loads.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using User = de.BrileTia.PIM.Objects.User;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    internal class UsedInAnreicherungViewModel : ListViewModel<EditorAnreicherungResult, long>
    {
        public UsedInAnreicherungViewModel(AnreicherungenAnzeigenMissingGTINsViewModel parent)
            : base()
        {
            MissingGtinsView = parent;
        }

        public AnreicherungenAnzeigenMissingGTINsViewModel MissingGtinsView { get; }

        /// <summary>
        /// The query joins users to results and left-joins the missing-GTIN table. It filters on
        /// the parent's selected GTIN, and the date filter is then appended to the same builder.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            var sb = new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<EditorAnreicherungResult>(),
                    Field.FromMappableObject<User, EditorAnreicherungResult>(nameof(User.Username), nameof(EditorAnreicherungResult.UserName)),
                },
                From = new JoinBuilder
                {
                    Left = JoinBuilder.FromMappableRelation<User, EditorAnreicherungResult>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<AnreicherungFehlendeGTIN>(),
                    On = FieldComparer.FromMappableRelation<AnreicherungFehlendeGTIN, EditorAnreicherungResult>()
                },
                Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), Operator.Equals, MissingGtinsView.SelectedItem.GTIN, true)
            };
            // Adds the parent's date-range condition on the result's Date column to the WHERE,
            // alongside the GTIN filter.
            MissingGtinsView.DateRange.AddWhereBuilder<EditorAnreicherungResult>(nameof(AnreicherungResult.Date), sb);
            return sb;
        }

        protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb)
        {
            return null;
        }
    }
}
