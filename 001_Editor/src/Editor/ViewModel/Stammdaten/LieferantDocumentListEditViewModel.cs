/*
 * Manages the documents attached to one Lieferant inside a list editor, where the
 * ListEditViewModel base drives loading, adding and editing, and this class supplies the dialogs
 * and SQL for each step. Adding reads a user-chosen file into a stream on a new Document, and the
 * insert stores it and takes back the new ID. Editing writes only type and name. Loading selects
 * the mapped DocumentBase fields for this Lieferant, while the file content is fetched later by
 * FileActionCommand, which reads it by ID and hands the bytes to a save or open callback.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Input;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.Core.UI;
using de.BrileTia.UI.Dialogs;
using System.Windows;
using de.BrileTia.Data;
using MySqlConnector;
using static de.BrileTia.UI.AppEx;
using de.BrileTia.Core;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantDocumentListEditViewModel : ListEditViewModel<Document, int>
    {
        public LieferantDocumentListEditViewModel(Lieferant lief)
        {
            Lieferant = lief;
        }
        /// <summary>
        /// Its ID filters the loaded rows and is stamped on every newly added document.
        /// </summary>
        public Lieferant Lieferant { get; }

        private RelayICommand<Document> _CopyLinkCommand;
        public ICommand CopyLinkCommand
        {
            get
            {
                if (_CopyLinkCommand is null)
                {
                    _CopyLinkCommand = new RelayICommand<Document>(p => {
                        // An explicit command parameter wins over the current selection, and with
                        // neither the command does nothing.
                        Document doc = p ?? SelectedItem;
                        if (doc is null)
                            return;
                        // The ID's raw bytes in machine byte order are Base64-encoded and then
                        // URL-encoded, because Base64 may contain '+', '/' and '='; for an int ID
                        // 1 on a little-endian machine, bytes 01 00 00 00 give "AQAAAA==" and then
                        // "AQAAAA%3d%3d".
                        var id_str = Convert.ToBase64String(BitConverter.GetBytes(doc.ID));
                        id_str = HttpUtility.UrlEncode(id_str);
                        string link = App.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/LieferantenDocumentDownload?id=" + id_str;
                        Clipboard.SetText(link);
                        MetroMessageBox.Show(AppFindString("xWasCopiedToClipboard", link), AppFindString("clipboard"), MetroMessageBoxButton.OK);
                    });
                }
                return _CopyLinkCommand;
            }
        }

        /// <summary>
        /// Returns null when the file dialog is cancelled.
        /// </summary>
        protected override Document GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var frm = new OpenFileDialog();
            if (frm.ShowDialog() != true)
                return null;
            // The stream stays open on the Document so the insert can read the file content from
            // DataSteam.
            var stream = File.OpenRead(frm.FileName);
            return new Document
            {
                Bezeichnung = Path.GetFileNameWithoutExtension(frm.FileName),
                DataSteam = stream,
                FileExtension = Path.GetExtension(frm.FileName),
                FileSize = (int)stream.Length,
                Lieferant = Lieferant.ID
            };
        }

        protected override void InsertItem(Document newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var query = newItem.ToInsertBuilder(false);
            // The value returned by ExecuteNonQuery is taken as the new row's ID.
            newItem.ID = (int) ctpair.ExecuteNonQuery(query);
        }

        protected override bool ModifyItem(Document copy)
        {
            // The dialog edits the copy, and only a true dialog result counts as accepted.
            DocumentEditDialog dlg = new DocumentEditDialog(copy);
            return dlg.ShowDialog() == true;
        }

        protected override void UpdateItem(Document original, Document copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // Only DokumentType and Bezeichnung are written, keyed by ID, so file content, size
            // and extension never change after insert.
            var query = new UpdateBuilder
            {
                SetList = new KeyValuePairCollection
                {
                    KeyValuePair.FromMappableObject<Document>(nameof(Document.DokumentType), copy.DokumentType),
                    KeyValuePair.FromMappableObject<Document>(nameof(Document.Bezeichnung), copy.Bezeichnung)
                },
                TableName = TableName.FromMappableObject<Document>(),
                Where = FieldValueComparer.FromMappableObject<Document>(nameof(Document.ID), Operator.Equals, copy.ID)
            };
            ctpair.ExecuteNonQuery(query);
        }

        private FileActionCommand _DownloadCommand;
        public ICommand DownloadCommand
        {
            get
            {
                if (_DownloadCommand is null)
                {
                    _DownloadCommand = new FileActionCommand(() => SelectedItem, (doc, buff) =>
                    {
                        // The filter offers only the stored extension, and a cancelled dialog
                        // writes nothing.
                        var frm = new SaveFileDialog
                        {
                            Filter = $"Dokument|*{doc.FileExtension}",
                            FileName = doc.Bezeichnung
                        };
                        if (frm.ShowDialog() != true)
                            return;

                        // FileMode.Create overwrites an existing file at the chosen path.
                        using (FileStream writer = File.Open(frm.FileName, FileMode.Create))
                        {
                            writer.Write(buff, 0, buff.Length);
                        }
                    });
                }
                return _DownloadCommand;
            }
        }

        private FileActionCommand _OpenCommand;
        public ICommand OpenCommand
        {
            get
            {
                if (_OpenCommand is null)
                {
                    _OpenCommand = new FileActionCommand(() => SelectedItem, (doc, buff) =>
                    {
                        // Files go to a fixed temp subfolder and are named by document ID, so
                        // opening the same document again overwrites the earlier copy before
                        // Process.Start opens it.
                        string tmplocaion = Path.Combine(Path.GetTempPath(), "LS-PIM", "Docs");
                        if (!Directory.Exists(tmplocaion))
                            Directory.CreateDirectory(tmplocaion);
                        string filename = Path.Combine(tmplocaion, $"{doc.ID}.{doc.FileExtension}");
                        using (FileStream writer = File.Open(filename, FileMode.Create))
                        {
                            writer.Write(buff, 0, buff.Length);
                        }
                        Process.Start(filename);
                    });
                }
                return _OpenCommand;
            }
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            FieldCollection fieldCollection = new FieldCollection();
            // Only fields whose map direction includes Select are queried, and rows are limited to
            // this Lieferant.
            var map = MappableObject.GetMap(typeof(DocumentBase));
            foreach (var field in map.Fields)
            {
                if ((field.Direction & MapDirection.Select) == MapDirection.Select)
                    fieldCollection.Add(new Field(field.Name));
            }

            var select = new SelectBuilder()
            {
                Fields = fieldCollection,
                From = TableName.FromMappableObject<Document>(),
                Where = FieldValueComparer.FromMappableObject<Document>(nameof(Document.Lieferant), Operator.Equals, Lieferant.ID)
            };

            // Adds the string for DokumentType to the query under the alias TypeNameString.
            select.AddPimStringSelect<Document>(nameof(Document.DokumentType), "TypeNameString");
            return select;
        }

        /// <summary>
        /// Fetches the stored content of one document on demand and passes the document and its
        /// bytes to the callback given by the owning command.
        /// </summary>
        public class FileActionCommand : CommandBase<Document>
        {
            private readonly Action<Document, byte[]> docCallback;
            private readonly Func<Document> getSelectedItem;

            public FileActionCommand(Func<Document> getSelectedItem, Action<Document, byte[]> docCallback)
            {
                this.getSelectedItem = getSelectedItem;
                this.docCallback = docCallback;
            }

            public override bool CanExecute(Document parameter)
            {
                // Returns false for a null parameter, so this is true only when a Document is
                // actually passed.
                return parameter is Document;
            }

            public override void Execute(Document parameter)
            {
                // Falls back to the selected item, and with neither it throws before the try
                // block, so this case shows no message box.
                Document doc = parameter ?? getSelectedItem?.Invoke() ?? throw new InvalidOperationException("No Selection!");

                byte[] buff;
                try
                {
                    // The buffer is sized from FileSize, and GetBytes reads at most that many
                    // bytes from column 0 of the first row.
                    buff = new byte[doc.FileSize];
                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
                        .SqlExecuteReader(new SelectBuilder()
                        {
                            Fields = Field.FromMappableObject<Document>(nameof(Document.DataSteam)),
                            From = TableName.FromMappableObject<Document>(),
                            Where = FieldValueComparer.FromMappableObject<Document>(nameof(Document.ID), Operator.Equals, doc.ID)
                        }, reader =>
                        {
                            reader.Read();
                            reader.GetBytes(0, 0, buff, 0, doc.FileSize);
                            // The loaded bytes also replace the document's DataSteam as a
                            // MemoryStream over the same buffer.
                            doc.DataSteam = new MemoryStream(buff);
                        });
                    docCallback(doc, buff);
                }
                catch (Exception ex)
                {
                    // Any failure in the query or the callback is shown as a detailed error, and
                    // the command then stops.
                    MetroMessageBox.Show(ex.ToDetailedString(), AppFindString("error"), MetroMessageBoxButton.OK);
                    return;
                }
            }
        }
    }
}
