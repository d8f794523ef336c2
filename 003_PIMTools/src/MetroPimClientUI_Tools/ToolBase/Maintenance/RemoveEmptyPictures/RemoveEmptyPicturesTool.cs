/*
 * Loads every VariationPicture ID and asks the PIM server for each picture file. It deletes the
 * database row when the server answers 404 with the body "image file not found on server". The
 * check runs in parallel with a cancellable console progress.
 */
using Connection = de.BrileTia.Data.MySqlConnector.MySqlHandler;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace de.BrileTia.PIM.Tools.RemoveEmptyPictures
{
    internal class RemoveEmptyPicturesTool : ToolBase
    {
        #region Properties

        public override UserRole MinUserRole => UserRole.Employee;

        public override string Name => "RemoveEmptyPictures";

        public override bool RequiresUser => true;

        #endregion Properties

        #region Methods

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            // The progress starts indeterminate while all IDs load. A cancel during loading
            // returns false before any server request.
            using (var progress = new PimConsoleProgress()
            {
                CanCancel = true,
                IsIndeterminate = true,
                Message = "Lade Bilder..."
            })
            {
                var pictures = Connection.SqlExecuteMapAll<List<VariationPicture>, VariationPicture>(new SelectBuilder
                {
                    Fields = Field.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID)),
                    From = TableName.FromMappableObject<VariationPicture>()
                });

                if (progress.IsCanceled)
                    return false;

                progress.Max = pictures.Count;
                progress.Value = 0;
                progress.IsIndeterminate = false;
                progress.Message = "Prüfe Bilder...";

                // After a cancel, each remaining callback returns false right away instead of
                // sending its request.
                ParallelHelper.ExecureParallelOnDebugSerial(pictures, (pic) =>
                {
                    progress.Increment();
                    if (progress.IsCanceled)
                        return false;
                    try
                    {
                        // The downloaded bytes are discarded; only whether the request throws
                        // matters.
                        _ = WebRequestHandler.SendRequest(PimTools.CurrentUser, (client) => client.DownloadData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/Picture?file=" + Images.SQLIDToID(pic.ID)));
                    }
                    catch (Exception ex) when (ex is WebException wex && wex.Response is HttpWebResponse resp && resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        using (var reader = new StreamReader(resp.GetResponseStream()))
                        {
                            string response = reader.ReadToEnd();
                            // A 404 with any other body is rethrown, so a missing route or a
                            // different server error never deletes a row.
                            if (response != "image file not found on server")
                                throw;
                        }
                        // Only the database row is deleted; no file on disk is touched.
                        Connection.SqlExecuteNonQuery(pic.ToDeleteBuilder());
                    }
                    return true;
                });
            }
            return true;
        }

        #endregion Methods
    }
}
