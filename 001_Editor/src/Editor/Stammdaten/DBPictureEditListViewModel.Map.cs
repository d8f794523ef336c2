using System.IO;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    public abstract partial class DBPictureEditListViewModel<TPic, TElement>
    {
        /// <summary>
        /// Liest eine Bilddatei in das Bild: Daten, Bildtyp (nach der Endung), Name und Hauptbild-Kennzeichen (GenerateNameFromFileName)
        /// und, bei einem neuen Bild, der Datensatz, zu dem es gehört.
        /// </summary>
        protected virtual void Map(TPic picture, string fileName)
        {
            // The whole file is read into memory, and the picture keeps the stream as its data.
            picture.DataSteam = new MemoryStream(File.ReadAllBytes(fileName));
            picture.Type = fileName.FindType();
            // The main-image flag comes from GenerateNameFromFileName.
            picture.Name = GenerateNameFromFileName(fileName, out bool isMainFile);
            picture.IstHauptbild = isMainFile;
            // Only a picture not yet saved gets the parent's key. Replacing the file of a stored
            // picture keeps its parent.
            if (!picture.IsIDValid)
            {
                picture.ForeignKey = ParentElement.ID;
            }
        }

        /// <summary>Löscht das Bild (der Container selbst hat keine Tabelle).</summary>
        protected override void DeleteItem(Container selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The container has no table of its own, so only the picture row is deleted.
            ctpair.ExecuteNonQuery(selectedItem.Picture.ToDeleteBuilder());
        }

        /// <summary>Übernimmt die geänderten Werte in das Bild der Liste (der Container hat keine eigenen).</summary>
        protected override void UpdateOldItemAfterUpdate(Container old, Container copy)
        {
            old.Picture.UpdateProperties(copy.Picture);
        }
    }
}
