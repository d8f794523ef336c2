/*
 * Imports JPEG files from a directory tree into the database as VariationPicture rows, matching
 * each file to an article variation by the GTIN at the start of its file name. A file named
 * "gtin_name.jpg" becomes a named picture, and a plain "gtin.jpg" becomes the unnamed main
 * picture. Each file first has its variation ID looked up; it is skipped if no variation matches,
 * if a picture with the same variation and name already exists, or if the file is empty. Files are
 * processed in parallel, so console lines can appear in any order.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.IO;
using System.Threading.Tasks;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tools.EANPicToDBPic
{
    internal class EANPicToDBPicTool : ToolBase
    {
        #region Properties

        /// <inheritdoc/>
        public override UserRole MinUserRole
            => UserRole.Guest;

        /// <inheritdoc/>
        public override string Name
            => "EANPicToDBPic";

        /// <inheritdoc/>
        public override bool RequiresUser
            => true;

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            Console.Write($"Order ({Data.Images.PicturePath}): ");
            // Empty or whitespace input falls back to the picture path shown in the prompt.
            string directory = Console.ReadLine();

            if (string.IsNullOrWhiteSpace(directory))
                directory = Data.Images.PicturePath;

            // Each file runs on its own thread-pool task, so the database calls below are issued
            // concurrently.
            Parallel.ForEach(Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories), file =>
            {
                // Upper-casing lets ".jpg", ".Jpeg" and similar variants match; every other
                // extension leaves type null and the file is skipped.
                string ext = Path.GetExtension(file)?.ToUpper();
                ImageType? type = null;

                if (ext == ".JPG" || ext == ".JPEG")
                    type = ImageType.JPEG;

                if (type == null)
                    return;

                // Cache files are not imported.
                if (Data.Images.IsCacheName(file))
                    return;

                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                string name = null;
                string gtin;

                // The name is split at the first underscore. For example, "4006381333931_back"
                // gives GTIN "4006381333931" and name "back", and "123_a_b" gives name "a_b". A
                // leading underscore (und == 0) makes the whole name the GTIN.
                int und = fileNameWithoutExtension.IndexOf('_');
                if (und > 0)
                {
                    gtin = fileNameWithoutExtension.Substring(0, und);
                    name = fileNameWithoutExtension.Substring(und + 1);
                }
                else
                    gtin = fileNameWithoutExtension;

                var variationID = ConnectionHandler.SqlExecuteScalar<long?>(new SelectBuilder
                {
                    Fields = Field.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.ID), true),
                    From = TableName.FromMappableObject<ArtikelVariationBase>(),
                    Where = FieldValueComparer.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.GTIN), Operator.Equals, gtin, true)
                });

                // No variation has this GTIN, so the file is skipped.
                if (variationID == null)
                    return;

                IWhereBuilder nameCondition = null;
                // For an unnamed file, an existing picture counts as a match when its Name is
                // either the empty string or NULL.
                if (name == null)
                    nameCondition = new OrWhere
                    {
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), Operator.Equals, string.Empty, true),
                        IsNull.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name))
                    };
                else
                    nameCondition = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.Name), Operator.Equals, name, true);

                var selPictureByName = new SelectBuilder
                {
                    Fields = Field.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), true),
                    From = TableName.FromMappableObject<VariationPicture>(),
                    Where = new AndWhere
                    {
                        FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), Operator.Equals, variationID, true),
                        nameCondition
                    }
                };

                // An existing picture for the same variation and name means the file is skipped,
                // so repeated runs do not insert it again.
                VariationPicture v = ConnectionHandler.SqlExecuteMapSingle<VariationPicture>(selPictureByName);
                if (v != null)
                    return;

                // The finally block disposes v on every exit, including the early return for empty
                // files.
                try
                {
                    v = new VariationPicture
                    {
                        ForeignKey = variationID,
                        IstHauptbild = name == null,
                        Name = name,
                        DataSteam = File.OpenRead(file),
                        Type = type.Value
                    };

                    // Zero-length files are not inserted.
                    if (v.DataSteam.Length == 0)
                        return;

                    var insert = v.ToInsertBuilder(false);
                    // The value returned by the insert is stored as the picture's ID and printed
                    // together with the file path.
                    v.ID = ConnectionHandler.SqlExecuteNonQuery(insert);
                    Console.WriteLine($"{file} => {v.ID}; {v.Name}");
                }
                finally
                {
                    v?.Dispose();
                }
            });

            return true;
        }

        #endregion
    }
}
