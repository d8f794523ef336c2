/*
 * Copies a whole MySQL database from the source server into a chosen target server, then copies
 * every variation picture between the two servers over HTTP. The source is read through
 * MySqlHandler's static members, and the target through its own handler. Execute picks the target,
 * refuses it when it is the source, and connects with foreign key checks off. It copies the tables
 * before the images. For each table, the target copy is dropped and recreated from the source
 * definition, then the rows are streamed into batched multi-row INSERTs. Image failures set a
 * shared flag that decides Execute's result, while table errors end the run as exceptions.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Web;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace de.BrileTia.PIM.Tools.PullRemotePimserver
{
  class PullRemotePimserverTool : ToolBase
  {
    /// <summary>
    /// Set by any image worker whose download or upload fails. Execute returns its negation, so one
    /// failed picture makes the run report failure.
    /// </summary>
    private bool bildFehler;

    public override UserRole MinUserRole => UserRole.Moderator;

    public override string Name => nameof(PullRemotePimserver);
    public override bool RequiresDBConnection => true;
    public override bool RequiresUser => true;

    public override bool Execute(bool isCommandLineStart, string[] args)
    {
      Console.WriteLine("Quellserver " + PimTools.CurrentSettings.ServerEndpointName);
      Console.WriteLine();
      Console.Write("Zielserver");
      // When Find yields no endpoint for the "localEPName" argument, the user picks one from all
      // known endpoints.
      var target = PimServerConnectionpoints.Find(CommandLineArgument.ValueAs<string>("localEPName", null));
      if (target == null)
      {
        Console.WriteLine();
        target = CommandLineHelper.Select(PimServerConnectionpoints.Endpoints, (i) => i.Name);
      }
      else
      {
        Console.WriteLine(" " + target.Name);
      }

      // Endpoints are compared by name only. This stops the tool from dropping and refilling the
      // source's own tables.
      if (target.Name == PimTools.CurrentSettings.ServerEndpointName)
      {
        Console.WriteLine("Remote Server == Local Server!");
        return false;
      }

      Console.WriteLine();
      // DisableFKChecks is passed to Connect as a callback that receives a connection index and
      // the connection itself.
      using (MySqlHandler localHandler = new MySqlHandler(target.MySQLSettings, MySqlHandler.Current.ConnectionCount, false))
      {
        Console.WriteLine("Verbinde...");
        localHandler.Connect(DisableFKChecks);
        Console.WriteLine("Ok");
        Console.WriteLine();
        // Tables must be copied first, because CopyImages reads the picture rows from the target
        // database.
        CopyTablesAndData(localHandler);
        CopyImages(localHandler, target);
      }
      return !bildFehler;
    }

    /// <summary>
    /// With foreign key checks off for the session, tables can be dropped, created and filled in
    /// the order SHOW TABLES returns them, whatever references exist between them.
    /// </summary>
    private static void DisableFKChecks(int index, MySqlConnection connection)
    {
      using (var cmd = connection.CreateCommand())
      {
        cmd.CommandText = "SET foreign_key_checks=0";
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Wraps the name in backticks and doubles any inner backtick, so a`b becomes `a``b`. A null
    /// name becomes an empty quoted identifier.
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
      return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
    }

    private void CopyImages(MySqlHandler localHandler, PimServerConnectionpoints localServer)
    {
      Console.WriteLine("Suche Bilder...");
      // Only ID and Type are loaded, and they come from the freshly copied target data.
      var result = localHandler.ExecuteMapAll<List<VariationPicture>, VariationPicture>(new SelectBuilder() { Fields = FieldCollection.FromMappableObject<VariationPicture>("ID", "Type"), From = TableName.FromMappableObject<VariationPicture>() });
      Console.WriteLine(result.Count + " Bilder gefunden.");
      using (var progress = new PimConsoleProgress(result.Count))
      {
        progress.PrintMessageOn100Percent = true;
        progress.Message = "Upload";
        // The items may run concurrently, so progress, bildFehler and localHandler are shared
        // across the workers.
        result.ExecureParallelOnDebugSerial(item =>
        {
          progress.Increment();

          try
          {
            // A picture row without a type has no file to transfer, so it is deleted from the
            // target instead.
            if (!item.Type.HasValue)
            {
              localHandler.ExecuteNonQuery(item.ToDeleteBuilder());
              return;
            }

            // The same relative URI serves both steps: the file is downloaded from the source
            // server and uploaded to the target server.
            var file = Data.Images.SQLIDToID(item.ID) + item.Type.Value.GetFileExtension();
            string uri = "/api/v1/Picture?file=" + file;
            using (var stream = new MemoryStream(WebRequestHandler.SendRequest(PimTools.CurrentUser, client => client.DownloadData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + uri))))
            {
              Upload.UploadMultipartFormData(localServer.PimServerAddress + uri, client => { WebRequestHandler.AddUserInfo(client, PimTools.CurrentUser); }, null, new FileUploadInfo(file, stream));
            }
          }
          catch (Exception ex)
          {
            bildFehler = true;
            progress.AddLineToOutput("Bild " + item.ID + ": " + ex.Message);
            // For HTTP errors, the server's response body is logged as well as the exception
            // message.
            if (ex is WebException)
            {
              var wEx = ex as WebException;
              if (wEx.Response is HttpWebResponse)
              {
                var response = wEx.Response as HttpWebResponse;

                using (var responseReader = new StreamReader(response.GetResponseStream()))
                {
                  string errorText = responseReader.ReadToEnd();
                  progress.AddLineToOutput(errorText);
                }
              }
            }
          }
        });
      }
    }

    private void CopyTableData(List<string> tables, MySqlHandler localHandler)
    {
      foreach (var item in tables)
      {
        // The progress total is the row count of the source table.
        using (var progress = new PimConsoleProgress(MySqlHandler.SqlExecuteScalar<long>("SELECT COUNT(*) FROM " + QuoteIdentifier(item))))
        {
          progress.PrintMessageOn100Percent = true;
          progress.Message = "Kopiere Daten für " + item;
          MySqlHandler.SqlExecuteReader("SELECT * FROM " + QuoteIdentifier(item), reader =>
          {
            // sb holds the INSERT header followed by the pending row tuples. baseInsert keeps the
            // header so that ExecuteBatch can detect an empty batch and reset sb.
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO ");
            sb.Append(QuoteIdentifier(item));
            sb.Append(" (");
            for (int i = 0; i < reader.FieldCount; i++)
            {
              sb.Append(QuoteIdentifier(reader.GetName(i)));
              if (i < reader.FieldCount - 1)
              {
                sb.Append(", ");
              }
            }
            sb.Append(") VALUES");
            var baseInsert = sb.ToString();
            bool isEmpty = true;

            long rowIndex = 0;


            while (reader.Read())
            {
              // Once the pending statement passes 2,000,000 characters, it is sent before the next
              // row is added. For example, at 2,000,050 characters the batch is executed, sb is
              // reset to the header, and the row goes into a fresh statement.
              if (sb.Length > 2000000)
              {
                ExecuteBatch();
              }

              rowIndex++;
              // The first tuple after the header is preceded only by a line break. Every later
              // tuple is preceded by a comma and a line break.
              if (isEmpty)
              {
                sb.AppendLine();
                isEmpty = false;
              }
              else
              {
                sb.AppendLine(", ");
              }

              sb.Append("\t(");
              for (int i = 0; i < reader.FieldCount; i++)
              {
                object value = reader[i];
                // Each column value is rendered as an SQL literal using double-quote string
                // escaping.
                sb.Append(value.ToSQLValueString(StringEscapeOptions.DoubleQuotes));
                if (i < reader.FieldCount - 1)
                {
                  sb.Append(", ");
                }
              }
              sb.Append(" )");
            }

            // Sends whatever rows remain after the last threshold flush.
            ExecuteBatch();

            void ExecuteBatch()
            {
              // If nothing was appended since the last reset, the call does nothing, so a table
              // with no rows sends no INSERT.
              if (baseInsert.Length == sb.Length)
              {
                return;
              }
              progress.Value = rowIndex;
              string query = sb.ToString();
              try
              {
                localHandler.ExecuteNonQuery(query);
              }
              catch (Exception ex)
              {
                // The full SQL text becomes the message of the new exception. The exception stops
                // the copying of all remaining tables.
                throw new Exception(query, ex);
              }
              sb.Clear();
              sb.Append(baseInsert);
              isEmpty = true;
            }
          });
        }
      }

      Console.WriteLine();
    }

    private void CopyTablesAndData(MySqlHandler localHandler)
    {
      CommandLineHelper.WriteSeperator("Tabellen kopieren");
      List<string> tables = GetAllSourceTables();
      CopyTableStructures(tables, localHandler);
      CopyTableData(tables, localHandler);
    }

    private void CopyTableStructures(List<string> tables, MySqlHandler localHandler)
    {
      foreach (var item in tables)
      {
        Console.WriteLine("Kopiere Struktur für " + item + "...");
        // Any existing target table is dropped, along with its data, before it is recreated from
        // the source definition.
        localHandler.ExecuteNonQuery("DROP TABLE IF EXISTS " + QuoteIdentifier(item));
        MySqlHandler.SqlExecuteReader("SHOW CREATE TABLE " + QuoteIdentifier(item), reader =>
        {
          reader.Read();
          // The second column of the SHOW CREATE TABLE result holds the CREATE statement; the
          // first holds the table name.
          string query = Convert.ToString(reader[1]);
          localHandler.ExecuteNonQuery(query);
        });
      }

      Console.WriteLine();
    }

    private List<string> GetAllSourceTables()
    {
      Console.WriteLine("Rufe Tabellen ab...");
      List<string> ret = new List<string>();
      MySqlHandler.SqlExecuteReader("SHOW TABLES", reader =>
      {
        while (reader.Read())
        {
          ret.Add(Convert.ToString(reader[0]));
        }
      });

      Console.WriteLine(ret.Count + " Tabellen gefunden.");
      Console.WriteLine();
      return ret;
    }
  }
}
