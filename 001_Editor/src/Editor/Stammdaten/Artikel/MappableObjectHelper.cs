/*
 * Provides a Save extension that writes an object's current values to the database as a single
 * UPDATE and reports failure to the caller.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using MySqlConnector;
using System;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    static class MappableObjectHelper
    {
        /// <summary>
        /// Any exception is shown as its full text in an error box and turned into false.
        /// </summary>
        public static bool Save(this MappableObject obj)
        {
            try
            {
                ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(obj.ToUpdateBuilder());
                return true;
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"));
                return false;
            }
        }
    }
}
