/*
 * Serves as the base for tools that read an input text file and write an enriched UTF-8 copy.
 * Execute resolves the input and output paths, then opens the reader, the writer and a console
 * progress display. It lets the subclass run Prepare and then its own stream-based Execute.
 * Progress is sized by the input's byte length and stays indeterminate while Prepare runs. Any
 * exception is printed and turned into a false result.
 */
using System;
using System.IO;
using System.Text;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Auswertung
{
	abstract class AnreicherndeAuswertungBase : ToolBase
	{
		public override UserRole MinUserRole { get { return UserRole.Benutzer; } }

		public override bool RequiresDBConnection { get { return true; } }

		public override bool RequiresUser { get { return true; } }

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			if (!CommandLineHelper.TryGetParam("input", out var inputFile, true, null))
			{
				inputFile = CommandLineHelper.SelectFile(null);
				if (inputFile == null)
					return false;
			}
			// The default output name drops the input's directory and inserts "_Ausgewertet"
			// before the extension, so "liste.csv" becomes "liste_Ausgewertet.csv".
			var outFile = CommandLineHelper.TryGetOrEnter("output", "Dateiname oder Pfad der Ausgabe", Path.GetFileNameWithoutExtension(inputFile) + "_Ausgewertet" + Path.GetExtension(inputFile));
			if (outFile == null)
				return false;
			try
			{
				using (var reader = new StreamReader(File.OpenRead(inputFile), Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
				{
					// FileMode.Create replaces an existing output file, and UTF8Encoding(true)
					// writes a byte-order mark.
					using (var writer = new StreamWriter(File.Open(outFile, FileMode.Create), new UTF8Encoding(true)))
					{
						using (var progress = new PimConsoleProgress())
						{
							progress.Max = reader.BaseStream.Length;
							progress.IsIndeterminate = true;

							// Returning false here aborts the run, but the output file has already
							// been created by this point.
							if (!Prepare(inputFile, reader, outFile, writer, isCommandLineStart, args))
								return false;

							progress.IsIndeterminate = false;

							Execute(reader, writer, progress, isCommandLineStart, args);
						}
					}
				}
				Console.WriteLine();
				Console.WriteLine("Daten gespeichert in " + outFile);
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				return false;
			}
		}

		protected virtual bool Prepare(string inputFile, StreamReader reader, string outFile, StreamWriter writer, bool isCommandLineStart, string[] args)
		{
			return true;
		}

		protected abstract void Execute(StreamReader reader, StreamWriter writer, PimConsoleProgress progress, bool isCommandLineStart, string[] args);
	}
}
