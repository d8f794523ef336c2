/*
 * Maintains the GLN numbers of one supplier as an editable list. The overrides give the generic
 * list base four things: a query for this supplier's rows, a new entry typed in by the user, the
 * insert for that entry, and label edits on a copy. A separate command bulk-imports GLNs from CSV
 * for the same supplier ID and writes each row outside the list's executor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using MySqlConnector;
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using MahApps.Metro.Controls;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    internal class LieferantGLNListEditViewModel : ListEditViewModel<GLN, long>
    {
        public LieferantGLNListEditViewModel(Lieferant lieferant)
        {
            Lieferant = lieferant;
        }

        private RelayICommand _ImportCommand;
        public ICommand ImportCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                if (_ImportCommand == null)
                    _ImportCommand = new RelayICommand((p) => 
                        {
                            GLNCSVImportDialog dlg = new GLNCSVImportDialog(Lieferant.ID);
                            dlg.ShowDialog();
                            // Runs only after the modal dialog has closed, so the list is reset
                            // once the import has finished.
                            Items = null;
                        });
                return _ImportCommand;
            }
        }

        public Lieferant Lieferant { get; }

        protected override GLN GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            string gln = TextEingabeDialog.Show(AppEx.AppFindString("gln"));
            // Null input and text that is not a whole number, such as "40-12", both yield null
            // instead of an item, while "4012345000009" becomes ID 4012345000009.
            if (gln == null)
                return null;
            if (!long.TryParse(gln, out long glnL))
                return null;

            var newObject = new GLN();
            newObject.ID = glnL;
            newObject.LieferantID = Lieferant.ID;

            return newObject;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder result = new SelectBuilder();
            result.Fields = TableName.FromMappableObject<GLN>();
            result.From = TableName.FromMappableObject<GLN>();
            // Restricts the rows to GLNs whose LieferantID equals this supplier's ID.
            result.Where = FieldValueComparer.FromMappableObject<GLN>(nameof(GLN.LieferantID), Operator.Equal, Lieferant.ID);

            return result;
        }

        protected override void InsertItem(GLN newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            try
            {
                var cmd = newItem.ToInsertBuilder(true);
                ctpair.ExecuteNonQuery(cmd);
            }
            catch (Exception e) when (e?.Message.IndexOf("duplicate", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // Finds the supplier already holding this GLN by joining suppliers to GLN rows on
                // the new item's ID, so the message can name it, and keeps the original exception
                // as the inner one.
                var l = ctpair.ExecuteMapSingle<LieferantBase>(new SelectBuilder()
                    {
                        Fields = TableName.FromMappableObject<LieferantBase>(),
                        From = JoinBuilder.FromMappableRelation<LieferantBase, GLN>(),
                        Where = FieldValueComparer.FromMappableObject<GLN>("ID", Operator.Equal, newItem.ID)
                    }
                );
                throw new InvalidOperationException(AppEx.AppFindString("glnUsedOnSupplierX", l), e);

            }
        }

        protected override bool ModifyItem(GLN copy)
        {
            string r = TextEingabeDialog.Show(AppEx.AppFindString("designation"), lastValue: copy.LabelName);
            // Only the label is editable, and a cancelled dialog or an unchanged value returns
            // false to report no modification.
            if (r == null || r == copy.LabelName)
                return false;

            copy.LabelName = r;
            return true;
        }

        private class GLNCSVImportDialog : CSVImportDialog
        {
            public GLNCSVImportDialog(long lieferantID)
            {
                LieferantID = lieferantID;
            }
            public long LieferantID { get; }

            protected override bool ParallelImport => true;

            /// <summary>
            /// Declares the single column "GLN" as a long, the type that ImportRow casts the value
            /// back to.
            /// </summary>
            protected override TargetFieldCollection TargetFields
                => new TargetFieldCollection(new TargetField("GLN", typeof(long)).ToOneElementArray());

            protected override void ImportRow(Dictionary<string, object> values, TargetFieldCollection targetFields)
            {
                // Each row is written by its own static call with an insert that updates on
                // duplicate key, so re-importing a known GLN does not raise the duplicate error.
                ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(new GLN()
                {
                    GLNNummer = (long)values["GLN"],
                    LieferantID = LieferantID
                }.ToInsertIntoOnDuplicateKeyUpdateBuilder());
            }
        }
    }
}
