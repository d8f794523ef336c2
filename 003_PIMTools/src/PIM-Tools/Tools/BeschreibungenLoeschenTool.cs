/*
 * Interactive admin tool that deletes all description strings for one supplier in one chosen
 * country. The user first picks a supplier and then a country; if either selection returns null,
 * the tool stops with false before touching the database. It then selects the matching string
 * records through a join with articles and deletes them one by one, showing a progress bar.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using MySqlConnector;
using System.Collections.Generic;
using System.Linq;

namespace de.BrileTia.PIM.Tools.BeschreibungenLoeschen
{
    class BeschreibungenLoeschenTool : ToolBase
    {
        public override Objects.UserRole MinUserRole => Objects.UserRole.Admin;
        public override string Name => "BeschreibungenLöschen";
        public override bool RequiresUser => true;
        public override string ShortInfo => "Löscht alle Beschreibungen eines Lieferanten.";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var lieferant = CommandLineHelper.SelectLieferant();
            if (lieferant == null)
                return false;
            System.Console.WriteLine();
            var land = CommandLineHelper.SelectLand();
            if (land == null)
                return false;
            System.Console.WriteLine();

            System.Console.WriteLine("Suchen...");
            // The inner join on IDStringSet = BeschreibungStringID limits the matches to strings
            // used as article descriptions. The two AND conditions narrow them to the chosen
            // country and to articles of the chosen supplier. Only the string table's fields are
            // selected, so each result maps back to a PIMStringBase.
            SelectBuilder selectBuilder = new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Objects.PIMStringBase>(),
                From = new JoinBuilder
                    {
                        Left = TableName.FromMappableObject<Objects.PIMStringBase>(),
                        Join = Join.Inner,
                        Right = TableName.FromMappableObject<Objects.Artikel>(),
                        On = FieldComparer.FromMappableObject<Objects.PIMStringBase, Objects.Artikel>("IDStringSet", Operator.Equals, "BeschreibungStringID")
                    },
                Where = new AndWhere
                {
                    FieldValueComparer.FromMappableObject<Objects.PIMStringBase>("IDLand", Operator.Equals, land.ID),
                    FieldValueComparer.FromMappableObject<Objects.Artikel>("LieferantID", Operator.Equals, lieferant.ID),
                }
            };
            // The full result list is loaded before any deletion starts, so its count sizes the
            // progress bar.
            var result = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<Objects.PIMStringBase>, Objects.PIMStringBase>(selectBuilder);
            System.Console.WriteLine(result.Count.ToString() + " Beschreibungen gefunden.");

            System.Console.WriteLine("Löschen...");
            using (var progressBar = new PimConsoleProgress(result.Count))
            {
                foreach (var item in result)
                {
                    progressBar.Increment();
                    // Each record is deleted with its own non-query statement built from that
                    // record.
                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(item.ToDeleteBuilder());
                }
            }
            // Returns true even when zero descriptions were found.
            return true;
        }
    }
}
