/*
 * Copies the localized name of label and series characteristics into their non-localized name,
 * then removes their localized strings. It asks once for a country, then handles each type in
 * turn. Every Merkmal whose type ID is assigned in the settings is loaded with its name for that
 * country. The name is written into NonLocalizedName where that is blank. Afterwards all PIMString
 * rows of the visited string sets are deleted.
 */
using System;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;
using System.Collections.Concurrent;
using System.Collections.Generic;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Tools.Import;

namespace de.BrileTia.PIM.Tools.LabelAndSeriesToNonLocalizedMerkmal
{
	internal class LabelAndSeriesToNonLocalizedMerkmalTool : ToolBase
	{
		public override UserRole MinUserRole => UserRole.Administrator;

		public override string Name => "LabelAndSeriesToNonLocalizedMerkmal";

		public override bool RequiresDBConnection => true;
		public override bool RequiresUser => true;

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			// The selected country applies to both characteristic types handled below.
			long landID = CommandLineHelper.SelectLand().ID;
			Console.WriteLine();

			ToNonLocalized(MERKMALTYPE.MERKMALTYPE_LABEL, landID);
			Console.WriteLine();

			ToNonLocalized(MERKMALTYPE.MERKMALTYPE_SERIENMERKMAL, landID);

			return true;
		}

		private static void ToNonLocalized(MERKMALTYPE type, long landID)
		{
			long? typeid = PimTools.CurrentSettings.GetMerkmalZuweisung(type).TypeID;
			// A type without an assignment in the settings is reported and skipped, without
			// touching the database.
			if (!typeid.HasValue)
			{
				Console.WriteLine("Type " + type.ToString() + " ist in den Einstellungen nicht zugewiesen!");
				return;
			}

			Console.WriteLine("Lade " + type.ToString() + " Merkamle...");

			// Only ID, NonLocalizedName and StringSetID are selected. The helper gets StringSetID,
			// NameString and landID, so NameString is read through each row's string set for the
			// chosen country.
			List<Merkmal> list = Merkmal.SqlExecuteMapAll<List<Merkmal>, Merkmal>(PimStringHelper.AddPimStringSelect<Merkmal>(new SelectBuilder()
			{
				Fields = FieldCollection.FromMappableObject<Merkmal>(nameof(Merkmal.ID), nameof(Merkmal.NonLocalizedName), nameof(Merkmal.StringSetID)),
				From = TableName.FromMappableObject<Merkmal>(),
				Where = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, typeid.Value)
			}, nameof(Merkmal.StringSetID), nameof(Merkmal.NameString), landID));

			Console.WriteLine("Ändere " + list.Count.ToString() + " Merkmale...");

			// A concurrent bag is used because the loop body may run on several threads.
			ConcurrentBag<long> stringSetIDs = new ConcurrentBag<long>();

			using (var progress = new PimConsoleProgress(list))
			{
				ParallelHelper.ExecureParallelOnDebugSerial(list, item =>
				{
					progress.Increment();

					// The ID is collected before the blank check, so rows that already have a
					// non-localized name also lose their strings in the delete below.
					stringSetIDs.Add(item.StringSetID);

					if (!string.IsNullOrWhiteSpace(item.NonLocalizedName))
					{
						return;
					}

					Merkmal.SqlExecuteNonQuery(new UpdateBuilder()
					{
						SetList = KeyValuePair.FromMappableObject<Merkmal>(nameof(Merkmal.NonLocalizedName), item.NameString, true),
						TableName = TableName.FromMappableObject<Merkmal>(),
						Where = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.ID), Operator.Equals, item.ID)
					});

				});
			}

			// The delete runs only after every row is processed and is skipped when no rows were
			// loaded, so no statement with an empty ID list is sent.
			if (!stringSetIDs.IsEmpty)
			{
				Console.WriteLine("Lösche alte Strings...");

				PIMString.SqlExecuteNonQuery(new DeleteBuilder()
				{
					TableName = TableName.FromMappableObject<PIMString>(),
					Where = InBuilder<long>.CreateFromMappableObject<PIMString>("IDStringSet", stringSetIDs, true)
				});
			}
		}
	}
}
