/*
 * Exports the picture blobs stored on variation pictures to image files on disk. A count query
 * sizes a console progress display, then a reader streams ID, Type and DataSteam for every row.
 * Each non-null blob is written into a directory derived from its ID under the picture root, named
 * by the ID plus the extension for its image type. An error on one row is printed and the loop
 * moves on to the next row.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Extensions.System;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools;
using System;
using System.IO;

namespace de.BrileTia.PIM.Tools.DBPicToFIlePic
{
    class DBPicToFilePicTool : ToolBase
    {
        public override bool RequiresDBConnection => true;

        public override string Name => "DBPicToFilePic";

        public override UserRole MinUserRole => UserRole.Admin;

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var selectBuilder = new SelectBuilder()
            {
                Fields = FieldCollection.FromMappableObject<VariationPicture>("ID", "Type", "DataSteam"),
                From = TableName.FromMappableObject<VariationPicture>()
            };
            // The copy with its fields replaced by Count.All yields the row total that the
            // progress display needs.
            var selectBuilderCount = selectBuilder.Clone();
            selectBuilderCount.Fields = Count.All;

            int count = MySqlHandler.SqlExecuteScalar<int>(selectBuilderCount);

            using (PimConsoleProgress progress = new PimConsoleProgress(count))
                MySqlHandler.SqlExecuteReader(selectBuilder, reader =>
                 {
                     while(reader.Read())
                     {
                         try
                         {
                             // Incremented before the null check, so rows without data still
                             // advance the progress.
                             progress.Increment();
                             byte[] data = reader[nameof(VariationPicture.DataSteam).GetFieldByPropertyName<VariationPicture>()] as byte[];
                             // 'as' also yields null when the column holds something other than a
                             // byte array, so such rows are skipped as well.
                             if (data == null)
                                 continue;

                             long id = reader[nameof(VariationPicture.ID).GetFieldByPropertyName<VariationPicture>()].ChangeType<long>();
                             ImageType type = reader[nameof(VariationPicture.Type).GetFieldByPropertyName<VariationPicture>()].ChangeType<ImageType>();

                             string directoryPath = Path.Combine(Images.PicturePath, Images.GetPath(id));
                             // CreateDirectory does nothing when the directory already exists.
                             Directory.CreateDirectory(directoryPath);
                             // FileMode.Create overwrites an existing file of the same name, so a
                             // rerun rewrites the files.
                             using (FileStream fileStream = System.IO.File.Open(Path.Combine(directoryPath, id.ToString() + type.GetFileExtension()), FileMode.Create, FileAccess.Write, FileShare.None))
                                 fileStream.Write(data, 0, data.Length);
                         }
                         catch (Exception ex)
                         {
                             // Catching per row keeps one failed read or write from ending the
                             // whole export.
                             Console.WriteLine(ex.ToDetailedString());
                         }
                     }
                 });
            return true;
        }
    }
}
