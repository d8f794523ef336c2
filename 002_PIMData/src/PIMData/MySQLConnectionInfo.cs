/*
 * Holds serializable MySQL connection parameters. The password is stored only as SecurePassword,
 * the Base64 text of its bit-inverted UTF-8 bytes. Password encodes on set and decodes on get, and
 * XmlIgnore keeps the plain form out of XML output.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace de.BrileTia.PIM.Data
{
  [Serializable]
  public class MySQLConnectionInfo
  {
    public MySQLConnectionInfo
    (
      string mysqlHost,
      string mysqlUserName,
      string mysqlPassword,
      string mysqldatabase,
      uint mysqlPort,
      bool mysqlUseSSL
    )
    : this()
    {
      Server = mysqlHost;
      Usernane = mysqlUserName;
      Password = mysqlPassword;
      Database = mysqldatabase;
      Port = mysqlPort;
      UseSSL = mysqlUseSSL;
    }

    public MySQLConnectionInfo()
    {
    }

    public string Database
    {
      get; set;
    }

    [XmlIgnore]
    public string Password
    {
      get {
        // With SecurePassword null, Convert.FromBase64String throws ArgumentNullException.
        var data = Convert.FromBase64String(SecurePassword);
        FlipBits(data);
        return Encoding.UTF8.GetString(data);
      }
      set {
        var data = Encoding.UTF8.GetBytes(value);
        FlipBits(data);
        SecurePassword = Convert.ToBase64String(data);
      }
    }

    public uint Port
    {
      get; set;
    }

    public string SecurePassword
    {
      get; set;
    }

    public string Server
    {
      get; set;
    }

    public string Usernane
    {
      get; set;
    }

    public bool UseSSL
    {
      get; set;
    }

    private static void FlipBits(byte[] arr)
    {
      for (int i = 0; i < arr.Length; i++)
      {
        // Inverting every bit is its own inverse, so this one method serves both encoding and
        // decoding.
        arr[i] = (byte)~arr[i];
      }
    }
  }
}
