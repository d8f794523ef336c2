/*
 * Fills in the AddedBy field with the logged-in user's ID in every table whose row type implements
 * IAddedInfo and derives from MappableObject. Types are found by reflection over the assembly that
 * defines IAddedInfo, and abstract ones are skipped. For each type, one UPDATE touches only rows
 * where AddedBy is NULL, so running the tool again leaves values that are already set unchanged.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.Extensions;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Data.Extensions;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;

namespace de.BrileTia.PIM.Tools.IAddedInfoUserSetter
{
	class IAddedInfoUserSetterTool : ToolBase
	{
		#region Properties (4) 

		public override UserRole MinUserRole => UserRole.Editor;

		public override string Name => "IAddedInfoUserSetter";

		public override bool RequiresDBConnection => true;

		public override bool RequiresUser => true;

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Execute(bool isCommandLineStart, string[] args)
		{
			foreach (var type in typeof(IAddedInfo).Assembly.GetTypes())
			{
				if (typeof(IAddedInfo).IsAssignableFrom(type))
					if (typeof(MappableObject).IsAssignableFrom(type))
						if (!type.IsAbstract)
						{
							Console.Write(type.FullName + ": ");
							// A three-dot placeholder is shown while the update runs. Afterwards
							// the cursor goes back, blanks it and writes the affected row count in
							// its place, so 'Namespace.Type: ...' becomes 'Namespace.Type: 12'.
							int actualPos = Console.CursorLeft;
							Console.Write("...");

							long affected = ConnectionHandler.SqlExecuteNonQuery(new UpdateBuilder()
							{
								TableName = new TableName(MappableObject.GetTableName(type)),
								SetList = new KeyValuePair()
								{
									Key = MappableObject.GetFieldByPropertyName(type, nameof(IAddedInfo.AddedBy), false),
									Value = PimTools.CurrentUser.ID
								},
								Where = new IsNull()
								{
									Field = MappableObject.GetFieldByPropertyName(type, nameof(IAddedInfo.AddedBy), false)
								}
							});

							Console.CursorLeft = actualPos;
							Console.Write("   ");
							Console.CursorLeft = actualPos;

							Console.WriteLine(affected);
						}
			}

			return true;
		}

		#endregion Methods 
	}
}
