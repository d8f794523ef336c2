/*
 * Deletes picture directories under the picture path whose numeric ID no longer appears in the
 * VariationPicture table. Prepare reads all picture IDs and the highest one once, and keeps them
 * in a Context. WithPicture is then called with a directory, its ID and that Context, and decides
 * from that snapshot alone. Against the live database the directory is removed recursively; on any
 * other connection it is only reported, as a dry run.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tools.DeleteUnreferencedPictures
{
    internal class DeleteUnreferencedPicturesTool : PictureDirEnumeratingToolBase<DeleteUnreferencedPicturesTool.Context>
    {
        #region Properties

        /// <inheritdoc/>
        public override UserRole MinUserRole
            => UserRole.Guest;



        #region Name

        private const string _Name
            = "DeleteUnreferencedPictures";

        /// <inheritdoc/>
        public override string Name
            => _Name;

        #endregion



        /// <inheritdoc/>
        public override bool RequiresUser
            => true;



        /// <inheritdoc/>
        protected override string RootDirectory
            => Data.Images.PicturePath;

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override Context Prepare(bool isCommandLineStart, string[] args)
        {
            var ids = GetPictureIDs<VariationPicture>(out long higestID);
            return new Context(ids, higestID);
        }

        /// <inheritdoc/>
        protected override void WithPicture(string imageDirectory, long imageID, Context context, PimConsoleProgress progress)
        {
            // A directory whose ID is still referenced by a picture row is kept.
            if (context.IDs.Contains(imageID))
                return;

            // IDs at or above the highest ID read in Prepare are never deleted. For example, with
            // MaxID 500, an unreferenced directory 600 stays. With an empty table MaxID is 0, so
            // no directory with a non-negative ID is deleted.
            if (imageID >= context.MaxID)
                return;

            // Only a live-database connection deletes for real; otherwise the path is written to
            // the progress output with the German prefix for "deleted".
            if (PimTools.CurrentSettings.ConnectionPoint.IsLiveDB)
                Directory.Delete(imageDirectory, true);
            else
                progress.AddLineToOutput($"Gelöscht: {imageDirectory}");
        }

        private HashSet<long> GetPictureIDs<T>(out long higestID)
            where T : PictureBase
        {
            HashSet<long> ids = new HashSet<long>();

            // A local variable is needed because a lambda cannot capture an out parameter; it is
            // copied to higestID after the query has run.
            long tmpHigestID = 0;

            // Only the ID column of the VariationPicture table is selected, and the callback runs
            // once per row.
            ConnectionHandler.SqlExecuteMap<VariationPicture>(new SelectBuilder
            {
                Fields = Field.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), true),
                From = TableName.FromMappableObject<VariationPicture>()
            },
            i =>
            {
                ids.Add(i.ID);
                if (i.ID > tmpHigestID)
                    tmpHigestID = i.ID;

                return true;
            });

            higestID = tmpHigestID;

            return ids;
        }

        #endregion



        #region Context

        /// <summary>
        /// Holds the immutable snapshot from Prepare that every WithPicture call compares against.
        /// </summary>
        internal class Context
        {
            public Context(HashSet<long> ids, long maxID)
            {
                IDs = ids;
                MaxID = maxID;
            }
            public HashSet<long> IDs { get; }
            public long MaxID { get; }
        }

        #endregion
    }
}
