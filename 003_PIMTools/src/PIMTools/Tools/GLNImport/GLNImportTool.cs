/*
 * Imports GLN numbers for suppliers from a CSV file through an import dialog. Each mapped row
 * names a supplier by short code, and ImportMappableRow resolves it to the supplier ID and inserts
 * a GLN record for it. Execute returns whether the dialog closed with a positive result.
 */
using de.BrileTia.Core.DesignPatterns;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.PIM.Data.Extensions;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Dialogs;
using MahApps.Metro.Controls;
using System;

namespace de.BrileTia.PIM.Tools.GLNImport
{
	class GLNImportTool : ToolBase
	{
		#region Properties (2) 

		public override string Name => "GLNImport";

		public override bool RequiresUser => true;

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			// The dialog must run on an STA thread; .Result blocks until it closes, and a null
			// dialog result counts as false.
			return TaskHelper.ExecuteInSTAThread(() => new Import().ShowDialog().GetValueOrDefault()).Result;
		}

		#endregion Methods 

		#region Classes (2) 

		// Nested Classes (2) 

		class Import : CSVImportDialogIMappable<Obj>
		{
			#region Properties (1) 

			/// <summary>
			/// Rows may be imported concurrently, so ImportMappableRow keeps all its state in
			/// locals.
			/// </summary>
			protected override bool ParallelImport => true;

			#endregion Properties 

			#region Methods (1) 

			// Protected Methods (1) 

			protected override void ImportMappableRow(Obj obj, TargetFieldCollection targetFields)
			{
				// The short code may match either ShortCutIM32 or ShortCutIM64 of a supplier, and
				// only the ID is selected.
				var selectBuilder = new SelectBuilder()
				{
					Fields = Field.FromMappableObject<Lieferant>(nameof(Lieferant.ID), true),
					From = TableName.FromMappableObject<Lieferant>(),
					Where = new OrWhere()
					{
						FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), Operator.Equals, obj.LieferantKurztext, true),
						FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM64), Operator.Equals, obj.LieferantKurztext, true)
					}
				};

				var id = ConnectionHandler.SqlExecuteScalar<long?>(selectBuilder);

				if (!id.HasValue)
					throw new ArgumentException($"Lieferant '{obj.LieferantKurztext}' nicht gefunden!", nameof(obj.LieferantKurztext));

				ConnectionHandler.SqlExecuteNonQuery(new GLN()
				{
					LieferantID = id.Value,
					GLNNummer = obj.GLNNummer
				}.ToInsertIgnoreBuilder());
			}

			#endregion Methods 
		}

		/// <summary>
		/// Target of the CSV column mapping; GLNNummer is a long, so its column must hold a whole
		/// number.
		/// </summary>
		class Obj : MappableObject
		{
			#region Properties (2) 

			[MappableAttribute]
			public long GLNNummer { get; set; }

			[MappableAttribute]
			public string LieferantKurztext { get; set; }

			#endregion Properties 
		}

		#endregion Classes 
	}
}
