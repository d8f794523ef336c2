using System.IO;
using de.BrileTia.PIM.Objects;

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
            picture.DataSteam = new MemoryStream(File.ReadAllBytes(fileName));
            picture.Type = fileName.FindType();
            picture.Name = GenerateNameFromFileName(fileName, out bool isMainFile);
            picture.IstHauptbild = isMainFile;
            if (!picture.IsIDValid)
            {
                picture.ForeignKey = ParentElement.ID;
            }
        }
    }
}
