using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// Runs the file commands of PIMtools in their own process. Each test checks the printed output
    /// or the files left in a folder from PimToolsRun.NewFolder.
    /// </summary>
    public class FileToolsTests
    {
        [Fact]
        public void RatingList_PrintsTheBoundsOfEachLetter()
        {
            var run = PimToolsRun.Run("command=RatingList");

            Assert.True(run.ExitCode == 0, run.Output);
            // Both "." and "," are accepted as the decimal mark, so the test passes under any
            // current culture. The counted spaces fix the column padding of the table.
            Assert.Matches(@"A {13}- ~0[.,]86", run.Output);
            Assert.Matches(@"B {7}~0[.,]86 - ~0[.,]71", run.Output);
            // G has only a lower bound: its upper column is printed as blanks.
            Assert.Matches(@"G {7}~0[.,]14 - {7}", run.Output);
        }

        [Fact]
        public void InvalidPicFileFixer_RenamesDoubledArticleNumbers()
        {
            var dir = PimToolsRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "123_123_1.jpg.jpg"), "a");
            File.WriteAllText(Path.Combine(dir, "sub", "55_55_1.jpg"), "b");
            File.WriteAllText(Path.Combine(dir, "sub", "55_1.jpg"), "c");
            // an article name that is no number
            File.WriteAllText(Path.Combine(dir, "ab_ab_2.jpg"), "d");

            // The input is the folder, then an empty line that answers the next prompt with Enter.
            var run = PimToolsRun.RunWithInput(dir + "\n\n", "command=InvalidPicFileFixer");

            Assert.Contains("Done", run.Output);
            // Doubled numbers and the doubled extension are collapsed. "sub/55_55_1.jpg" is not
            // renamed over the existing "sub/55_1.jpg": it is gone, and the next line shows the
            // existing file keeps its content "c". The list is in ordinal order, so "123" < "ab" <
            // "sub/".
            Assert.Equal(new[] { "123_1.jpg", "ab_2.jpg", "sub/55_1.jpg" }, Files(dir));
            Assert.Equal("c", File.ReadAllText(Path.Combine(dir, "sub", "55_1.jpg")));
        }

        [Fact]
        public void DiscardImageCache_DeletesOnlyCacheFiles()
        {
            var dir = PimToolsRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // Only the "w_" and "Small_" names count as cache files here; the plain numbered names
            // must survive.
            foreach (var name in new[] { "1.jpg", "w_1.jpg", "sub/Small_2.jpg", "sub/2.jpg" })
            {
                File.WriteAllText(Path.Combine(dir, name), name);
            }

            var run = PimToolsRun.RunWithInput(dir + "\n", "command=DiscardImageCache");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal(new[] { "1.jpg", "sub/2.jpg" }, Files(dir));
        }

        [Fact]
        public void DuplicateImageFinder_DeletesAllButOneOfEqualFiles()
        {
            var dir = PimToolsRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.jpg"), "abc");
            File.WriteAllText(Path.Combine(dir, "sub", "b.jpg"), "abc");
            File.WriteAllText(Path.Combine(dir, "c.jpg"), "xyz");

            // The J/N question is read with Console.ReadKey, which Mono answers only from a terminal.
            var run = PimToolsRun.RunInTerminal(new[] { "command=DuplicateImageFinder", "path=" + dir }, PimToolsRun.Step.Keys("[J/N]", "J"));

            Assert.True(run.ExitCode == 0, run.Output);
            // The equal files are reported in one line: the count 2, then the key of their shared
            // content.
            Assert.Contains("2   900150983CD24FB0D6963F7D28E17F72", run.Output);
            var left = Files(dir);
            // Which of a.jpg and sub/b.jpg stays is not fixed, so only the number of files left
            // and the file with other content are checked.
            Assert.Equal(2, left.Length);
            Assert.Contains("c.jpg", left);
        }

        [Fact]
        public void ExifRemover_RewritesJpegWithoutExif()
        {
            var dir = PimToolsRun.NewFolder();
            var file = Path.Combine(dir, "1.jpg");
            using (var bmp = new Bitmap(8, 8))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                var jpeg = ms.ToArray();
                // APP1 segment "Exif" with an empty big-endian TIFF directory, right after the start marker.
                var exif = new byte[] { 0xFF, 0xE1, 0, 22, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 0, 0, 0, 0, 0 };
                File.WriteAllBytes(file, jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray());
            }

            var run = PimToolsRun.RunWithInput(dir + "\n", "command=ExifRemover");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains(file, run.Output);
            // The whole file is read as ASCII, so the marker may not appear anywhere in it, not
            // only at the start.
            Assert.DoesNotContain("Exif", Encoding.ASCII.GetString(File.ReadAllBytes(file)));
            // The file must still load as an 8-pixel-wide JPEG, so removing the segment has not
            // broken the picture data.
            using (var img = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                Assert.Equal(8, img.Width);
            }
        }

        [Fact]
        public void ImportFormatGenerator_PrintsColumnsOfEachFileFormat()
        {
            var run = PimToolsRun.Run("command=ImportFormatGenerator");

            // The carriage returns are removed so this multi-line match holds with either line
            // ending.
            Assert.Contains("LS_ARTIKEL_DATEN_EXPORT\n0: LieferantnameKurz\n1: LieferantnameLang\n", run.Output.Replace("\r", ""));
            // The leading "\n" also follows a "\r", so this match needs no normalizing.
            Assert.Contains("\nXXX;XXX;LieferantnameKurz;LieferantnameLang;Artikelname;", run.Output);
            Assert.DoesNotContain("MerkmalImportUI", run.Output);
        }

        [Fact]
        public void ImportFieldTypeListGenerator_PrintsTypeAndDefaultOfEachField()
        {
            var run = PimToolsRun.Run("command=ImportFieldTypeListGenerator");

            Assert.Matches(@"\nEKCent: +Ganzzahl .* Standartwert: '0'", run.Output);
            Assert.Matches(@"\nGewichtKG: +Fließkommazahl .* Standartwert: ''", run.Output);
            Assert.Matches(@"\nArtikelname: +Zeichenkette Standartwert: ''", run.Output);
        }

        /// <summary>
        /// Paths are made relative to dir: the +1 skips the separator after it. Separators become
        /// '/' and the list is sorted ordinally, so the expected arrays hold on any platform and in
        /// any enumeration order.
        /// </summary>
        private static string[] Files(string dir)
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length + 1).Replace('\\', '/'))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
        }
    }
}
