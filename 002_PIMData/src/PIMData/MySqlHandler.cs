/*
 * Provides a PIM-specific MySQL handler that builds its connection string from a
 * MySQLConnectionInfo and exposes the most recently registered handler as Current. The static
 * helper goes through Current, so a handler must have been constructed before it is used.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.PIM.Data
{
  public class MySqlHandler : de.BrileTia.Data.MySqlConnector.MySqlHandler
  {
    public MySqlHandler(MySQLConnectionInfo dbsettings, int count, bool setCurrent = true)
      :
      base(setCurrent)
    {
      if (setCurrent) Current = this;
      this.DBSettings = dbsettings;
      ConnectionCount = count;
    }
    public MySqlHandler(Settings settings)
      :
      base(true)
    {
      Current = this;
      this.Settings = settings;
      // Connection data and connection count both come from the passed Settings; the other
      // constructor leaves Settings null.
      this.DBSettings = settings.ConnectionPoint.MySQLSettings;
      ConnectionCount = settings.DBConnectionCount;
    }
    public static MySqlHandler Current
    {
      get; private set;
    }
    public override int ConnectionCount
    {
      get;
    }
    public MySQLConnectionInfo DBSettings
    {
      get;
    }
    public Settings Settings
    {
      get;
    }

    public static T SqlExecuteMapSingleSelectAll<T>(IWhereBuilder where)
      where T : MappableObject, new()
    {
      return Current.ExecuteMapSingleSelectAll<T>(where);
    }

    public T ExecuteMapSingleSelectAll<T>(IWhereBuilder where)
      where T : MappableObject, new()
    {
      // Builds a select over T's table with the given filter and maps a single result into T.
      var query = PimMappableHelper.GetSelectAll<T>(where);
      return base.ExecuteMapSingle<T>(query);
    }

    protected override MySqlConnector.MySqlConnectionStringBuilder GetConnectionStringBuilder()
    {
      // Rebuilt from DBSettings on each call, so the password is decoded every time. SSL is either
      // required or off, and the character set is utf8mb4.
      return new MySqlConnector.MySqlConnectionStringBuilder
      {
        Server = DBSettings.Server,
        Port = DBSettings.Port,
        Database = DBSettings.Database,
        UserID = DBSettings.Usernane,
        Password = DBSettings.Password,
        SslMode = DBSettings.UseSSL ? MySqlConnector.MySqlSslMode.Required
          : MySqlConnector.MySqlSslMode.None,
        CharacterSet = "utf8mb4",
      };
    }
  }
}
