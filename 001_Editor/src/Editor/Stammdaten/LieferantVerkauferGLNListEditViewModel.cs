/*
 * Manages the GLN numbers of one Lieferant or one Verkaufer on top of ListEditViewModel. The query
 * filters GLN rows by the owner's ID. New and edited items come from the GLNErstellenBearbeiten
 * dialog, and their inserts and updates run on the transaction executor supplied by the base. A
 * CSV import command sends each row through a nested data target that upserts the GLN directly,
 * then drops the loaded Items. Duplicate-key failures on insert become messages naming the
 * supplier or seller that already holds the GLN.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Metro.Dialogs.ImportExport.DataTarget;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantVerkauferGLNListEditViewModel : ListEditViewModel<GLN, long>
    {
        /// <summary>
        /// Created on first access of ImportCommand and reused after that.
        /// </summary>
        RelayICommand _ImportCommand;
        /// <summary>
        /// Import target with one long column named GLN; each row becomes an upsert of a GLN linked
        /// to whichever owner this target carries.
        /// </summary>
        class GLNImportDataTarget : DataTargetBase
        {
            public Lieferant Lieferant { get; }
            public Verkaufer Verkaufer { get; }

            /// <summary>
            /// ImportRow only reads the two read-only owner properties and issues a standalone
            /// statement, so rows share no mutable state.
            /// </summary>
            public override bool ParallelImport => true;

            /// <summary>
            /// Registers the single GLN target field; each public constructor chains here.
            /// </summary>
            private GLNImportDataTarget()
            {
                internalCollection.Add(new TargetField("GLN",typeof(long)));
            }

            public GLNImportDataTarget(Lieferant lieferant, Verkaufer verkaufer):this()
            {
                Lieferant = lieferant;
                Verkaufer = verkaufer;
            }

            public GLNImportDataTarget(Verkaufer verkaufer) : this()
            {
                Verkaufer = verkaufer;
            }

            public GLNImportDataTarget(Lieferant lieferant) : this()
            {
                Lieferant = lieferant;
            }

            public override void ImportRow(Dictionary<string, object> values)
            {

                // values["GLN"] must hold a boxed long: the cast throws for any other type, and a
                // missing key throws KeyNotFoundException. The statement runs through the static
                // handler, not the list's transaction executor. If a row with the same key already
                // exists, it is updated instead of failing. A null owner writes a null ID column.
                ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>.SqlExecuteNonQuery(
                    new GLN()
                    {
                        GLNNummer = (long)values["GLN"],
                        LieferantID = Lieferant?.ID,
                        VerkauferID = Verkaufer?.ID
                    }
                    .ToInsertIntoOnDuplicateKeyUpdateBuilder());
            }
        }

        /// <summary>
        /// Each constructor sets exactly one owner and leaves the other null. That choice decides
        /// the filter in GetSelelectBuilder and the owner IDs written on add and import.
        /// </summary>
        public LieferantVerkauferGLNListEditViewModel(Lieferant lieferant)
        {
            Lieferant = lieferant;
        }
        public LieferantVerkauferGLNListEditViewModel(Verkaufer verkaufer)
        {
            Verkaufer = verkaufer;
        }

        public ICommand ImportCommand
        {
            get
            {
                if (_ImportCommand == null) _ImportCommand = new RelayICommand(p =>
                {
                    new CSVImportDialog(
                        new GLNImportDataTarget(Lieferant, Verkaufer))
                        .ShowDialog();
                    // Runs whatever the dialog outcome and discards the loaded Items.
                    Items = null;
                });
                return _ImportCommand;
            }
        }

        public Lieferant Lieferant { get; }

        public Verkaufer Verkaufer { get; }

        protected override GLN GetNewAddItem(ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            var w = new GLNErstellenBearbeiten();
            // GetValueOrDefault turns a null dialog result into false, so cancelling and closing
            // both yield null.
            if (!w.ShowDialog().GetValueOrDefault()) return null;

            // Only ID and LabelName come from the dialog; the owner IDs come from this view model.
            return new GLN()
            {
                ID = w.GLN.ID,
                LabelName = w.GLN.LabelName,
                LieferantID = Lieferant?.ID,
                VerkauferID = Verkaufer?.ID,
            };
        }
        protected override SelectBuilder GetSelelectBuilder()
        {
            IWhereBuilder where;
            // Lieferant is checked first if both are set; with neither, building the query throws.
            if (Lieferant != null)
            {
                where = FieldValueComparer.FromMappableObject<GLN>(nameof(GLN.LieferantID), Operator.Equals, Lieferant.ID);
            }
            else if (Verkaufer != null)
            {
                where = FieldValueComparer.FromMappableObject<GLN>(nameof(GLN.VerkauferID), Operator.Equals, Verkaufer.ID);
            }
            else throw new InvalidOperationException("No Lieferant or Verkaufer!");

            return new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<GLN>(),
                From = TableName.FromMappableObject<GLN>(),
                Where = where
            };
        }

        protected override void InsertItem(GLN newItem, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            // The catch filter lets only exceptions whose message contains "duplicate", in any
            // case, into the handler; all others propagate untouched.
            try
            {
                InsertIntoBuilder ib = newItem.ToInsertBuilder(true);
                ctpair.ExecuteNonQuery(ib);
            }
            catch (Exception ex) when (ex?.Message.IndexOf("duplicate", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                //GLN schon vergeben
                var sup = ctpair.ExecuteMapSingle<LieferantBase>(
                        new SelectBuilder()
                        {
                            Fields = TableName.FromMappableObject<LieferantBase>(),
                            From = JoinBuilder.FromMappableRelation<LieferantBase, GLN>(),
                            Where = FieldValueComparer.FromMappableObject<GLN>(nameof(newItem.ID), Operator.Equals, newItem.ID)
                        });
                // The supplier lookup joins LieferantBase to GLN on the new item's ID. A hit
                // becomes an InvalidOperationException with the localized text, keeping the
                // original as inner exception.
                if (sup != null) throw new InvalidOperationException(AppEx.AppFindString("glnUsedOnSupplierX", sup), ex);

                var s = ctpair.ExecuteMapSingle<Verkaufer>(
                        new SelectBuilder()
                        {
                            Fields = TableName.FromMappableObject<Verkaufer>(),
                            From = JoinBuilder.FromMappableRelation<Verkaufer, GLN>(),
                            Where = FieldValueComparer.FromMappableObject<GLN>(nameof(newItem.ID), Operator.Equals, newItem.ID)
                        });
                if (s != null) throw new InvalidOperationException(AppEx.AppFindString("glnUsedOnSellerX", s), ex);
                // If neither owner is found, the original exception is rethrown with its stack
                // trace kept.
                throw;
            }
        }

        protected override bool ModifyItem(GLN copy)
        {
            // The dialog edits copy in place; the method returns true only for a confirmed result.
            var w = new GLNErstellenBearbeiten(copy);
            return w.ShowDialog().GetValueOrDefault();
        }

        protected override void UpdateItem(GLN original, GLN copy, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            // Sets both ID and LabelName while matching on the original ID, so a changed ID
            // rewrites the key of the existing row.
            var ub = new UpdateBuilder()
            {
                SetList = new KeyValuePairCollection()
                {
                    KeyValuePair.FromMappableObject<GLN>(nameof(copy.ID), copy.ID),
                    KeyValuePair.FromMappableObject<GLN>(nameof(copy.LabelName), copy.LabelName)
                },
                TableName = TableName.FromMappableObject<GLN>(),
                Where = FieldValueComparer.FromMappableObject<GLN>(nameof(GLN.ID), Operator.Equals, original.ID),
            };

            ctpair.ExecuteNonQuery(ub);
        }
    }
}
