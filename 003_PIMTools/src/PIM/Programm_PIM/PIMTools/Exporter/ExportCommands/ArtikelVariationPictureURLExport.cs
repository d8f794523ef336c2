/*
 * Writes one CSV row per variation picture, ordered by the variation foreign key. Each row holds
 * the variation key, the converted image ID, the file extension, the MIME type and a download URL
 * built from the configured PIM server address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Export.ExportCommands
{
    class ArtikelVariationPictureURLExport : ExportCommand
    {
        public ArtikelVariationPictureURLExport() : base("Artikelbilder link export")
        { }

        public override void GetDataLine(IDataReader reader, List<string> line)
        {
            line.Add(reader[0].ChangeType<string>());

            // The converted ID is reused in the URL column, so the ImageID and URL columns always
            // refer to the same picture.
            string pictureID = Data.Images.SQLIDToID(reader[1].ChangeType<long>());
            line.Add(pictureID);

            // A null type leaves null entries for Format and MIME, so the row still has five
            // columns to match the header.
            ImageType? type = reader[2].ChangeType<ImageType?>();
            line.Add(type?.GetFileExtension());
            line.Add(type?.GetMimeType());

            line.Add(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/Picture?file=" + pictureID);
        }

        public override void GetHeaderLine(IDataReader reader, List<string> line)
        {
            line.Add("VariationsID");
            line.Add("ImageID");
            line.Add("Format");
            line.Add("MIME");
            line.Add("URL");
        }

        public override SelectBuilder GetSelectBuilder()
        {
            SelectBuilder sb = new SelectBuilder();

            // GetDataLine reads by position, so the order of these names fixes reader[0] as
            // ForeignKey, reader[1] as ID and reader[2] as Type.
            sb.Fields = FieldCollection.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), nameof(VariationPicture.ID), nameof(VariationPicture.Type), nameof(VariationPicture.Name));
            sb.From = TableName.FromMappableObject<VariationPicture>();
            sb.OrderBy = OrderBy.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), SortDirection.Ascending, true);

            return sb;
        }
    }
}
