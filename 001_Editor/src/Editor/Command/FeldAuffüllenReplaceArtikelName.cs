using de.BrileTia.Core.UI;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using System;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Command zum Auffüllen eines Feldes für mehrere Datensätze, ersetzt Text.
    /// </summary>
    /// <typeparam name="T">IDObject, deren Instanzen aufgefüllt werden sollen</typeparam>
    internal class FeldAuffüllenReplaceArtikelName<T> : FeldAuffüllenReplaceBase<T> where T : IDObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeldAuffüllenReplaceArtikelName{T}"/> class.
        /// </summary>
        /// <param name="getSelectedItem">Function delegate to get selected item</param>
        /// <param name="getItemsList">A function returning the collection of items for which the command is being executed</param>
        /// <param name="setIsRunning">Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird</param>
        public FeldAuffüllenReplaceArtikelName(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning) : base(getSelectedItem, getItemsList, setIsRunning)
        {
        }

        /// <inheritdoc/>
        protected override void ReplaceInDB(string fieldName, string newName, T item, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            // Exactly one row, matched by ID, is updated. The whole field value is overwritten
            // with newName, so any text replacement must already be applied to it.
            UpdateBuilder ub = new UpdateBuilder()
            {
                SetList = new KeyValuePair(fieldName, newName),

                TableName = TableName.FromMappableObject<T>(),
                Where = FieldValueComparer.FromMappableObject<T>("ID", Operator.Equals, item.ID)
            };

            // The UPDATE runs on the transaction passed in. This method neither commits nor rolls
            // back; that is left to the owner of ctpair.
            ctpair.ExecuteNonQuery(ub);
        }
    }
}
