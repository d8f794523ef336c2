/*
 * Asks the PIM server to re-upload images that already sit in a directory on an FTP server.
 * GetServerInfo fills in the FTP access data from command line arguments, stored user parameters
 * and prompts. GetFileIDs lists the FTP directory and turns the file names into database picture
 * IDs. UploadFileList sends these IDs to the server in blocks, authenticated as the logged-in PIM
 * user; Execute runs the three in this order.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Text;
using de.BrileTia.Core.Web;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Anreicherung;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace de.BrileTia.PIM.Tools.FTPImageReuploader
{
	class FTPImageReuploaderTool : ToolBase
	{
		#region Constants (1) 

		/// <summary>
		/// Number of picture IDs sent per upload request.
		/// </summary>
		const int BlockSize = 1000;

		#endregion Constants 

		#region Properties (4) 

		public override UserRole MinUserRole => UserRole.Editor;

		public override string Name => "FTPImageReuploader";

		public override bool RequiresUser => true;

		public override string ShortInfo => "Stellt eine Verbindung zu einem FTP-Server her und lädt alle Bilder anhand des angemeldenten Benutzers erneut auf den FTP-Server.";

		#endregion Properties 

		#region Methods (4) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			var serverInfo = GetServerInfo(args);

			if (serverInfo == null)
				return false;

			var fileIDs = GetFileIDs(serverInfo);
			UploadFileList(serverInfo, fileIDs);

			return true;
		}

		// Private Methods (3) 

		static List<long> GetFileIDs(Objects.Anreicherung.FTPPictureRemoteInfo ri)
		{
			List<long> files = new List<long>();

			CommandLineHelper.WriteSeperator("Abrufen");

			string uri = ri.Uri;
			Console.WriteLine("Sende Anfrage an " + uri + "...");

			FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(uri);
			// The listing returns one entry per line; anything up to the last slash is cut off so
			// that only the file name remains.
			request.Method = WebRequestMethods.Ftp.ListDirectory;
			request.Credentials = new NetworkCredential(ri.User, ri.Password);

			using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
			{
				using (System.IO.Stream responseStream = response.GetResponseStream())
				{
					using (StreamReader reader = new StreamReader(responseStream))
					{
						Console.WriteLine("Auf Antwort warten...");

						string line;
						int count = 0;
						bool first = true;

						while ((line = reader.ReadLine()) != null)
						{
							if (first)
							{
								first = false;
								Console.WriteLine("Verarbeite Antwort...");
							}

							int index = line.LastIndexOf("/");
							if (index > 0)
							{
								line = line.Substring(index + 1);
							}

							// skip selr and parent directories
							if (count == 0)
								if (line == "." || line == "..")
									continue;

							// count only rises after the dot check, so '.' and '..' are skipped
							// only while nothing has been counted yet. count also includes entries
							// that yield no picture ID, so the two totals printed below can
							// differ.
							count++;

							// IDToSQLID yields 0 for names it cannot map, and those entries are
							// dropped.
							long outID = Images.IDToSQLID(line);
							if (outID != 0)
							{
								files.Add(outID);
							}
						}

						Console.WriteLine(count.ToString() + " Zeilen gelesen.");
						Console.WriteLine(files.Count.ToString() + " Bilder gefunden.");
					}
				}
			}

			return files;
		}

		static Objects.Anreicherung.FTPPictureRemoteInfo GetServerInfo(string[] args)
		{
			Objects.Anreicherung.FTPPictureRemoteInfo ri = new Objects.Anreicherung.FTPPictureRemoteInfo();
			// Command line arguments are mapped first and LoadUserParams runs afterwards. Any
			// field that is still blank is then asked for interactively and must not be left
			// blank.
			CommandLineArgument.MapToObject(ri);

			ri.LoadUserParams();

			CommandLineHelper.WriteSeperator("Zugangsdaten");

			if (string.IsNullOrWhiteSpace(ri.Server))
			{
				ri.Server = PimTools.EnterString("FTP-Server", s => !string.IsNullOrWhiteSpace(s));
			}
			else
			{
				Console.WriteLine("FTP-Server aus CommandLineArgs: " + ri.Server);
			}

			if (string.IsNullOrWhiteSpace(ri.Path))
			{
				ri.Path = PimTools.EnterString("FTP-Pfad", s => !string.IsNullOrWhiteSpace(s));
			}
			else
			{
				Console.WriteLine("FTP-Pfad aus CommandLineArgs: " + ri.Path);
			}

			if (string.IsNullOrWhiteSpace(ri.User))
			{
				ri.User = PimTools.EnterString("FTP-User", s => !string.IsNullOrWhiteSpace(s));
			}
			else
			{
				Console.WriteLine("FTP-User aus CommandLineArgs: " + ri.User);
			}

			if (string.IsNullOrWhiteSpace(ri.Password))
			{
				ri.Password = PimTools.EnterSecretString("FTP-Passwort", s => !string.IsNullOrWhiteSpace(s));
			}
			else
			{
				Console.WriteLine("FTP-Passwort aus CommandLineArgs: ***");
			}

			return ri;
		}

		static void UploadFileList(Objects.Anreicherung.FTPPictureRemoteInfo ri, List<long> fileIDs)
		{
			// Every upload request sends the current PIM user's HTTP Basic credentials up front,
			// as base64 of 'username:password' in UTF-8. It also turns off Expect: 100-continue,
			// so the body is sent without waiting for an interim response.
			void PrepareRequest(HttpWebRequest req)
			{
				req.PreAuthenticate = true;
				req.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
					Encoding.UTF8.GetBytes(PimTools.CurrentUser.Username + ":" + PimTools.CurrentUser.Passwort));
				req.ServicePoint.Expect100Continue = false;
			}

			CommandLineHelper.WriteSeperator("Upload");
			NameValueCollection options = new NameValueCollection();
			// The FTP access data travel as form fields next to the uploaded file.
			ri.AddToNameValueCollection(options);

			using (PimConsoleProgress progress = new PimConsoleProgress(fileIDs.Count))
			{
				// One memory stream is reused for every block: it is truncated at the start of
				// each round, filled with one converted ID per line, flushed and rewound before
				// upload.
				using (StreamWriter sw = new StreamWriter(new MemoryStream()))
				{
					using (var enumerator = fileIDs.GetEnumerator())
					{
						progress.PrintMessageOn100Percent = false;

						bool done = false;
						while (!done)
						{
							sw.BaseStream.SetLength(0);

							progress.Message = "Block erstellen...";
							// Example with 2500 IDs: the rounds hold 1000, 1000 and 500 lines, and
							// the third round sets done but still uploads its 500. With exactly
							// 2000 IDs, a third round finds nothing, leaves the stream empty and
							// exits without a request. With no IDs at all, nothing is uploaded.
							for (int i = 0; BlockSize > i; i++)
							{
								if (!enumerator.MoveNext())
								{
									done = true;
									break; // Alle daten verarbeitet, nun nur noch Datei uploaden.
								}

								progress.Increment();

								// Each ID is converted back from database form to the picture ID
								// form before being written.
								var id = Images.SQLIDToID(enumerator.Current);
								sw.WriteLine(id);
							}

							sw.Flush();
							if (sw.BaseStream.Length == 0)
								break;
							sw.BaseStream.Position = 0;

							progress.Message = "Upload...";
							// Each block is posted as a file named input.csv to the ReuploadImages
							// endpoint of the configured PIM server.
							Upload.UploadMultipartFormData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/ReuploadImages", PrepareRequest, options, new FileUploadInfo("input.csv", sw.BaseStream));
						}
					}
				}
			}
		}

		#endregion Methods 
	}
}
