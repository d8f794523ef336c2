/*
 * Gets a folder from the "path" command-line parameter or, failing that, from a folder dialog. It
 * then MD5-hashes every .jpg file beneath that folder in parallel and groups the file paths by
 * hash in a dictionary guarded by a lock. Any hash with more than one path is printed with its
 * count. If such groups exist, the user is asked J/N, and on J every file but the first in each
 * group is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using de.BrileTia.Core.Threading;
using de.BrileTia.PIM.Data;

namespace de.BrileTia.PIM.Tools.DuplicatePicFinder
{
    class DuplicatePicFinderTool : ToolBase
	{
        public override string Name
		{
			get	{  return "DuplicateImageFinder"; }
		}

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			if (!CommandLineHelper.TryGetParam("path", out string path, true, null, true, true))
			{
				Console.WriteLine("Pfad wählen");

				// WinForms dialogs need an STA thread, so the dialog runs on one, and Result
				// blocks until the user closes it.
				path = TaskHelper.ExecuteInSTAThread(() =>
				{
					var fbd = new FolderBrowserDialog();
					fbd.SelectedPath = Images.PicturePath;
					if (fbd.ShowDialog() != DialogResult.OK)
						return null;

					return fbd.SelectedPath;
				}).Result;

				if (path == null)
					return false;
			}

			if (!Directory.Exists(path))
				return false;

			// Parallel.ForEach runs the body on several threads and Dictionary is not thread-safe,
			// so every read and add happens under this lock.
			var dicLock = new object();
			Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

			Console.WriteLine("Suche...");
			var files = Directory.GetFiles(path, "*.jpg", SearchOption.AllDirectories);
			Console.WriteLine(files.Length + " Dateien gefunden");

			Console.WriteLine("Vergleiche...");
			int progress = 0;

			Parallel.ForEach(files, (file) =>
			{
				// Interlocked gives each file its own count, and only every 100th prints: for
				// example count 300 of 1200 files shows 25%.
				var progressValue = Interlocked.Increment(ref progress);
				if (progressValue % 100 == 0)
				{
					Console.CursorLeft = 0;
					Console.Write(Math.Round(((double)progressValue / files.Length) * 100).ToString() + "%");
				}

				// Files that cannot be opened or read are left out of the dictionary and never
				// take part in deletion.
				try
				{
					using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (var hash = MD5.Create())
					{
						// The hash is written as hex without dashes, so files with identical bytes
						// share one dictionary key.
						var md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "");
						lock (dicLock)
						{
							if (!dic.TryGetValue(md5, out var list))
							{
								list = new List<string>();
								dic.Add(md5, list);
							}

							list.Add(file);
						}
					}
				}
				catch (Exception)
				{
				}
			});
			// Progress only prints at multiples of 100, so the final 100% is written here
			// explicitly.
			Console.CursorLeft = 0;
			Console.WriteLine("100%");

			bool foundDuplicates = false;
			foreach (var item in dic)
			{
				if (item.Value.Count == 1)
					continue;

				foundDuplicates = true;
				Console.WriteLine(item.Value.Count.ToString().PadRight(4) + item.Key);
				foreach (var pic in item.Value)
				{
					Console.WriteLine("    " + pic);

				}
				Console.WriteLine();
			}

			if (foundDuplicates == false)
			{
				Console.WriteLine("Keine doppellten Bilder gefunden!");
				return true;
			}

			// Any key other than J or N asks again.
			while (true)
			{
				Console.Write("Doppelte löschen? [J/N]: ");
				var key = Console.ReadKey();
				if (key.Key == ConsoleKey.J)
					break;

				if (key.Key == ConsoleKey.N)
					return true;
			}

			Console.WriteLine("Löschen...");
			foreach (var item in dic)
			{
				if (item.Value.Count == 1)
					continue;

				Console.WriteLine(item.Key);

				var list = item.Value;
				// Paths are removed from the end until one is left, so the first path added
				// survives; under parallel hashing, which copy that is depends on thread timing.
				while (list.Count > 1)
				{
					File.Delete(list[list.Count - 1]);
					list.RemoveAt(list.Count - 1);
				}
			}

			return true;
		}
	}
}
