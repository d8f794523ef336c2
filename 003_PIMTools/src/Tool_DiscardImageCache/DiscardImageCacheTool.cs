/*
 * Lets the user pick a directory, starting at the picture path, and deletes every file below it at
 * any depth that Data.Images.IsCacheName treats as a cache file, printing each path first.
 */
using System;
using System.IO;

namespace de.BrileTia.PIM.Tools.DiscardImageCache
{
    internal class DiscardImageCacheTool : ToolBase
    {
        #region Properties

        /// <inheritdoc/>
        public override string Name
            => "DiscardImageCache";

        #region ShortInfo

        private const string _ShortInfo
            = "Löscht den BilderCache";

        /// <inheritdoc/>
        public override string ShortInfo
            => _ShortInfo;

        #endregion

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            // If no string comes back from the selection, the tool returns false and nothing is
            // deleted.
            if (!(CommandLineHelper.SelectDirectory(Data.Images.PicturePath) is string dir))
                return false;

            Console
                .WriteLine("Suche...");

            foreach (var file in Directory
                .EnumerateFiles(dir, "*", SearchOption.AllDirectories))
            {
                // Any file that IsCacheName does not recognise is left untouched.
                if (!Data.Images.IsCacheName(file))
                    continue;

                Console.WriteLine(file);

                File.Delete(file);
            }

            return true;
        }

        #endregion
    }
}
