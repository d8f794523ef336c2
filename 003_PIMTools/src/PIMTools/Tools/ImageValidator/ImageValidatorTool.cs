/*
 * Reads the grouped GTINs of article variations from the database and checks each against the PIM
 * server in parallel. For each GTIN it asks the pictures API for its file list, then downloads
 * every listed file. Nothing downloaded is kept, so the run only exercises each picture request,
 * and it returns true once all GTINs are processed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.ImageValidator
{
	internal class ImageValidatorTool : ToolBase
	{
		public override string Name
		{
			get { return "ImageValidator"; }
		}

		public override bool RequiresDBConnection
		{
			get
			{
				return true;
			}
		}

		public override bool RequiresUser
		{
			get
			{
				return true;
			}
		}

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			var query = new SelectBuilder()
			{
				Fields = Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN)),
				From = TableName.FromMappableObject<ArtikelVariation>(),
				Group = GroupBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN)),
				Where = IsNull.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), true, true)
			};
			List<long> ids = query.ExecuteReader((reader) =>
			  {
				  var result = new List<long>();
				  while (reader.Read())
				  {
					  // ChangeType converts the column value to long whatever numeric type the
					  // reader returns.
					  result.Add(reader[0].ChangeType<long>());
				  }

				  return result;
			  });

			int i = 0;
			Parallel.ForEach(ids, item =>
			{
				// Shared counter via Interlocked, and progress prints every 10th GTIN: for example
				// 50 of 200 shows 25%.
				int progress = System.Threading.Interlocked.Increment(ref i);
				if (progress % 10 == 0)
				{
					Console.CursorLeft = 0;
					Console.Write(Math.Round(((double)progress / ids.Count) * 100).ToString() + "%");
				}

				var fileInfoReply = WebRequestHandler.SendRequest(
					PimTools.CurrentUser,
					(WebClient wc) => wc.DownloadString(PimTools.CurrentSettings.ConnectionPoint.PimServerAddress + "/api/v1/pictures?gtin=" + item));

				var payLoad = JObject.Parse(fileInfoReply);

				// The reply's "data" entry is read as an array whose elements are full download
				// URLs as strings.
				var fileInfos = payLoad["data"] as JArray;
				foreach (var fullFilePath in fileInfos)
				{
					var filePath = fullFilePath.Value<string>();
					// The returned bytes are not stored; only the request itself is made.
					WebRequestHandler.SendRequest(
						PimTools.CurrentUser,
						(WebClient wc) => wc.DownloadData(filePath));
				}
			});

			return true;
		}
	}
}
