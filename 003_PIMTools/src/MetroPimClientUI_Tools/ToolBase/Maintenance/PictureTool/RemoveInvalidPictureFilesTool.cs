/*
 * Checks the picture files in each image directory it is given by decoding them as images. When
 * one fails to decode, it deletes that directory and the matching VariationPicture row.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Drawing;
using System.IO;
using Connection = de.BrileTia.Data.MySqlConnector.MySqlHandler;

namespace de.BrileTia.PIM.Tools.RemoveInvalidPictureFiles
{
    internal class RemoveInvalidPictureFilesTool : PictureDirEnumeratingToolBase
    {
        #region Properties

        public override string Name => "RemoveInvalidPictureFiles";

        protected override string RootDirectory => Images.PicturePath;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Files are matched by the pattern "&lt;imageID&gt;.*". Image.FromStream with validation
        /// decodes each file, and invalid data raises ArgumentException. The first such file stops
        /// the check and removes the whole directory recursively, including files that would have
        /// decoded. Other exception types are not caught and propagate.
        /// </summary>
        protected override void WithPicture(string imageDirectory, long imageID, object context, PimConsoleProgress progress)
        {
            try
            {
                foreach (var file in Directory.EnumerateFiles(imageDirectory, imageID + ".*"))
                {
                    using (var str = File.OpenRead(file))
                    using (Image.FromStream(str, false, true)) { }
                }
            }
            catch (ArgumentException ex)
            {
                progress.AddLineToOutput("Deleting " + imageDirectory + ": " + ex.Message);
                Directory.Delete(imageDirectory, true);

                Connection.SqlExecuteNonQuery(new DeleteBuilder
                {
                    TableName = TableName.FromMappableObject<VariationPicture>(),
                    Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), Operator.Equal, imageID)
                });
            }
        }

        #endregion Methods
    }
}
