/*
 * Configures a selection dialog for enrichment results. AnreicherungAuswahlInfos describes the
 * columns (date, format, user) and the ID as the selected value. AnreicherungResultListViewModel
 * builds the query that loads the rows: the result fields plus the username from a left join with
 * the users, with the newest date first. The name of the joined user column must match the
 * UserName property that the third column binds to.
 */
using System.Collections.Generic;
using System.Windows.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    /// <summary>Die Anreicherungen zur Auswahl (AnreicherungAuswahl): Datum, Format und Benutzer, die neuesten zuerst.</summary>
    class AnreicherungAuswahlInfos : ListBearbeitenInfos
    {
        public AnreicherungAuswahlInfos() : base(new AnreicherungResultListViewModel())
        {
        }

        /// <summary>
        /// The selected value is the result's ID, taken with nameof so that it follows the property
        /// name.
        /// </summary>
        public override string SelectedValuePath => nameof(AnreicherungResult.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            // An iterator, so the columns are built only when the caller enumerates them.
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("date"), new Binding(nameof(AnreicherungResult.Date)) { StringFormat = "{0:g}" });
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("format"), nameof(AnreicherungResult.FormatName));
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("username"), nameof(AnreicherungResult.UserName));
        }
    }

    /// <summary>Die Anreicherungen mit dem Namen ihres Benutzers.</summary>
    class AnreicherungResultListViewModel : ListViewModel<AnreicherungResult, long>
    {
        /// <summary>
        /// All result fields plus User.Username under the alias UserName; the left join keeps
        /// results without a matching user, whose UserName then stays empty. Rows are sorted by
        /// Date, newest first.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            return new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<AnreicherungResult>(),
                    Field.FromMappableObject<User, AnreicherungResult>(nameof(User.Username), nameof(AnreicherungResult.UserName))
                },
                From = JoinBuilder.FromMappableRelation<AnreicherungResult, User>(Join.Left),
                OrderBy = OrderBy.FromMappableObject<AnreicherungResult>(nameof(AnreicherungResult.Date), SortDirection.Descending)
            };
        }
    }
}
