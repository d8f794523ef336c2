/*
 * Extends User with two request statistics that load lazily from the CalcTransfer rows whose
 * UserID equals this user's ID. AnzahlAnfragen sums their Count column, and LetzteAnfrage takes
 * their latest Date. Each AsyncLazy is created on first read and then reused.
 */
namespace de.BrileTia.PIM.Editor.Objects;

using System;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

internal class EditorUser : User
{
  private AsyncLazy<int?> _AnzahlAnfragen;
  private AsyncLazy<DateTime?> _LetzteAnfrage;

  public AsyncLazy<int?> AnzahlAnfragen
  {
    get
    {
      return this._AnzahlAnfragen ??= new AsyncLazy<int?>(() =>
      {
        return ConnectionHandler.SqlExecuteScalar<int?>(new SelectBuilder()
        {
          Fields = new IfNull(Sum.FromMappableObject<CalcTransfer>(nameof(CalcTransfer.Count)), 0),
          From = TableName.FromMappableObject<CalcTransfer>(),
          Where = FieldValueComparer.FromMappableObject<CalcTransfer>(nameof(CalcTransfer.UserID), Operator.Equal, this.ID),
        });
      });
    }
  }

  public AsyncLazy<DateTime?> LetzteAnfrage
  {
    get
    {
      return this._LetzteAnfrage ??= new AsyncLazy<DateTime?>(() =>
      {
        return ConnectionHandler.SqlExecuteScalar<DateTime?>(new SelectBuilder()
        {
          Fields = Max.FromMappableObject<CalcTransfer>(nameof(CalcTransfer.Date)),
          From = TableName.FromMappableObject<CalcTransfer>(),
          Where = FieldValueComparer.FromMappableObject<CalcTransfer>(nameof(CalcTransfer.UserID), Operator.Equal, this.ID),
        });
      });
    }
  }
}
