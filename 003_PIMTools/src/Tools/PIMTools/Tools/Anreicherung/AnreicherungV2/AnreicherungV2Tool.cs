using de.BrileTia.Core.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace de.BrileTia.PIM.Tools.AnreicherungV2
{
    public class AnreicherungV2Tool : ToolBase
    {
        public const string ToolName = nameof(AnreicherungV2);
        public const string TokenArgName = "token";
        public const string FileArgName = "file";
        public const string BeschreibungArgName = "beschreibung";

        public override string Name => ToolName;
        public override string ShortInfo => "Die aktuelle Version der Anreicherung.";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            // Token and file are required; without them the tool stops and returns false.
            if (!CommandLineHelper.TryGetParam(TokenArgName, out string token, true, "Token, welcher die Anreicherung identifiziert.", true, true)) return false;
            if (!CommandLineHelper.TryGetParam(FileArgName, out string file, true, "Datei, welche angereichert bzw. übertragen werden soll.", true, true)) return false;

            if (CommandLineHelper.TryGetParam(BeschreibungArgName, out string beschreibung)) Console.WriteLine(beschreibung);

            // The absolute path shows which directory a relative path was resolved against.
            if (!File.Exists(file))
            {
                Console.WriteLine($"Die Datei '{file}' wurde nicht gefunden! Absoluter Pfad {Path.GetFullPath(file)}");
                return false;
            }

            Console.WriteLine();

            var inputData = new NameValueCollection();
            PimTools.TryAddRegistrationDeviceDataString(inputData, "Device", true);

            inputData.Add(TokenArgName, token);
            inputData.Add("sourceFile", file);

            // All environment variables of the process are sent as extra form fields next to the
            // token and source path.
            foreach (System.Collections.DictionaryEntry item in Environment.GetEnvironmentVariables())
            {
                inputData.Add(item.Key?.ToString(), item.Value?.ToString());
            }

            Console.WriteLine("Upload...");
            try
            {
                // The file is always uploaded as "input.csv"; its real path travels in the
                // sourceFile field.
                var result = Upload.UploadMultipartFormData(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + $"/api/v2/Anreicherung?token={token}", null, inputData, new FileUploadInfo("input.csv", File.OpenRead(file)));

                CommandLineHelper.WriteSeperator("Response");
                using (var stream = new StreamReader(result.GetResponseStream(), Encoding.UTF8))
                {
                    Console.WriteLine(stream.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                // A WebException without an HTTP response, such as a failed connection, prints
                // nothing and returns false.
                if (ex.Response is HttpWebResponse response)
                {
                    using (var stream = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        CommandLineHelper.WriteSeperator("Response");
                        Console.WriteLine($"{response.StatusCode} {response.StatusDescription}");
                        string responseText = stream.ReadToEnd();
                        if (responseText.Length > 0)
                        {
                            Console.WriteLine();
                            // A JSON error body with a "data" property prints only that part; any
                            // other body is printed as received.
                            try
                            {
                                var json = JObject.Parse(responseText);

                                if (json.ContainsKey("data"))
                                {
                                    Console.WriteLine(json["data"].ToString());
                                }
                                else
                                {
                                    Console.WriteLine(responseText);
                                }
                            }
                            catch (Exception)
                            {
                                Console.WriteLine(responseText);
                            }
                        }
                    }
                }

                return false;
            }

            return true;
        }
    }
}
