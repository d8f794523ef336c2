/*
 * Holds a named set of server endpoints, each pairing a PIM web server address with MySQL
 * connection data. The list is built on the first read of Endpoints and kept as a read-only
 * collection. Find looks up an entry by exact name. Whether an entry counts as live is fixed at
 * construction from its database name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Data
{
  public sealed class PimServerConnectionpoints
  {
    /// <summary>
    /// Each of these five names is the name of one entry in Endpoints, so Find with these constants
    /// returns that entry.
    /// </summary>
    public const string BackupServerName = "Backup";
    public const string DefaultDevName = "Entwicklung Standard";
    public const string DefaultName = "Standard";
    public const string LocalServerAndDBName = "Entwicklung Lokaler Webserver und DB";
    public const string LocalServerName = "Entwicklung Lokaler Webserver";
    public static readonly string BuildConfigBasedDefaultName;
    private static ReadOnlyCollection<PimServerConnectionpoints> _Endpoints;

    static PimServerConnectionpoints()
    {
      // Set to DefaultName; nothing here assigns another value.
      BuildConfigBasedDefaultName = DefaultName;
    }
     
    /// <summary>
    /// Internal, so code outside this assembly cannot create entries and must pick one from
    /// Endpoints.
    /// </summary>
    internal PimServerConnectionpoints
    (
      string name,
      string pimWebserver,
      string mysqlHost,
      string mysqlUserName,
      string mysqlPassword,
      string mysqldatabase,
      uint mysqlPort,
      bool mysqlUseSSL
    )
    {
      Name = name;
      PimServerAddress = pimWebserver;
      MySQLSettings = new MySQLConnectionInfo
      (
        mysqlHost,
        mysqlUserName,
        mysqlPassword,
        mysqldatabase,
        mysqlPort,
        mysqlUseSSL
      );
      // Only the exact database name lspim counts as live; any other name, including lspim_dev,
      // makes IsDevDB true.
      IsLiveDB = mysqldatabase == "lspim";
    }

    public static ReadOnlyCollection<PimServerConnectionpoints> Endpoints
    {
      get {
        // Built lazily on first access and then reused, so every read returns the same collection
        // in the order listed below.
        if (_Endpoints == null)
        {
          _Endpoints = new List<PimServerConnectionpoints>
          {
            new PimServerConnectionpoints
            (
              name             : DefaultName,
              pimWebserver     : "https://pimserver.example:56443",
              mysqlHost        : "pimserver.example",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim",
              mysqlPort        : 3456,
              mysqlUseSSL      : true
            ),
             new PimServerConnectionpoints
             (
              name             : "Testdatenbank",
              pimWebserver     : "https://pimserver.example:56443",
              mysqlHost        : "pimserver.example",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim_dev",
              mysqlPort        : 3456,
              mysqlUseSSL      : true
            ),
            new PimServerConnectionpoints
            (
              name             : DefaultDevName,
              pimWebserver     : "https://192.168.199.209",
              mysqlHost        : "192.168.199.207",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim_dev",
              mysqlPort        : 3306,
              mysqlUseSSL      : false
            ),
            new PimServerConnectionpoints
            (
              name             : "Entwicklung Live Datenbank",
              pimWebserver     : "https://192.168.199.209",
              mysqlHost        : "192.168.199.207",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim",
              mysqlPort        : 3306,
              mysqlUseSSL      : false
            ),
            new PimServerConnectionpoints
            (
              name             : LocalServerName,
              pimWebserver     : "https://localhost:44399",
              mysqlHost        : "192.168.199.207",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim_dev",
              mysqlPort        : 3306,
              mysqlUseSSL      : false
            ),
            new PimServerConnectionpoints
            (
              name             : LocalServerAndDBName,
              pimWebserver     : "https://localhost:44399",
              mysqlHost        : "127.0.0.1",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim",
              mysqlPort        : 3306,
              mysqlUseSSL      : false
            ),
            new PimServerConnectionpoints
            (
              name             : BackupServerName,
              pimWebserver     : "https://203.0.113.10:56443",
              mysqlHost        : "203.0.113.10",
              mysqlUserName    : "pim_user",
              mysqlPassword    : "<db-password>",
              mysqldatabase    : "lspim",
              mysqlPort        : 3306,
              mysqlUseSSL      : false
            ),
          }.AsReadOnly();
        }
        return _Endpoints;
      }
    }

    /// <summary>
    /// This is the negation of IsLiveDB, so every entry is exactly one of the two.
    /// </summary>
    public bool IsDevDB => !IsLiveDB;

    public bool IsLiveDB
    {
      get;
    }

    public MySQLConnectionInfo MySQLSettings
    {
      get;
    }

    public string Name
    {
      get;
    }
    public string PimServerAddress
    {
      get;
    }

    public static PimServerConnectionpoints Find(string name)
    {
      // The comparison is exact and case-sensitive on Name.
      return Endpoints.FindItem(i => i.Name == name);
    }
  }
}
