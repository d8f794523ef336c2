/*
 * Base for admin tools that walk a three-level directory tree under RootDirectory and treat every
 * third-level directory name as a numeric image ID. Prepare runs once to build a shared context.
 * WithPicture is then called per image directory with that context and the progress bar. The
 * progress maximum is counted in a first pass, one tick per second-level directory. Directories
 * whose whole subtree holds no files are deleted afterwards.
 */
using de.BrileTia.PIM.Objects;
using System;
using System.IO;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;

namespace de.BrileTia.PIM.Tools
{
    /// <summary>
    /// Variant for tools that need no context: Prepare returns null.
    /// </summary>
    internal abstract class PictureDirEnumeratingToolBase : PictureDirEnumeratingToolBase<object>
    {
        protected override object Prepare(bool isCommandLineStart, string[] args)
        {
            return null;
        }
    }
    internal abstract class PictureDirEnumeratingToolBase<C> : ToolBase
    {
        protected abstract string RootDirectory { get; }
        protected abstract C Prepare(bool isCommandLineStart, string[] args);
        protected abstract void WithPicture( string imageDirectory, long imageID, C context, PimConsoleProgress progress);
        public override UserRole MinUserRole => UserRole.Admin;

        public override bool RequiresUser => true;

        public override bool Execute(bool isCommandLineStart, string[] args)
        {



            var context = Prepare(isCommandLineStart, args);

            Console.WriteLine("Zähle Bilder...");
            var maxProgress = CountTsnDsDirs();
            Console.WriteLine("Ausführen...");
            using (var progress = new PimConsoleProgress(maxProgress))
            {
                foreach (var tsnDir in Directory.EnumerateDirectories(RootDirectory))
                {
                    foreach (var dsDir in Directory.EnumerateDirectories(tsnDir))
                    {
                        progress.Message = dsDir;
                        progress.Increment();
                        foreach (var imageDir in Directory.EnumerateDirectories(dsDir))
                        {
                            var lastSlash = imageDir.LastIndexOf(Path.DirectorySeparatorChar);
                            // Takes the last path segment as the ID, for example ".../12/34/5678"
                            // gives 5678. A non-numeric name throws FormatException and ends the
                            // run.
                            var tsn = long.Parse(imageDir.Substring(lastSlash + 1));

                            WithPicture( imageDir, tsn, context, progress);

                        }
                        // Runs after WithPicture, so directories emptied by it are removed
                        // together with any empty subdirectories.
                        if (DirectoryIsEmpty(dsDir)) Directory.Delete(dsDir,true);
                    }
                    if (DirectoryIsEmpty(tsnDir)) Directory.Delete(tsnDir, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Counts a directory as empty when no file exists anywhere below it; empty subdirectories
        /// do not count.
        /// </summary>
        private static bool DirectoryIsEmpty(string dir)
        {
            foreach (var f in Directory.EnumerateFiles(dir))
            {
                return false;
            }
            foreach (var d in Directory.EnumerateDirectories(dir))
            {
                if (!DirectoryIsEmpty(d)) return false;
            }
            return true;
        }




        private long CountTsnDsDirs()
        {
            long amount = 0;
            foreach (var tsnDir in Directory.EnumerateDirectories(RootDirectory))
            {
                foreach (var dsDir in Directory.EnumerateDirectories(tsnDir))
                {
                    amount += 1;
                }
            }
            return amount;
        }
    }
}
