// Namespaces that the Anreicherung screens import although nothing of them is used: the Editor's own .AuswahlDialoge,
// .DataStatusBar, .Dialogs, .Message, .Resources, PIM's .BMEcat, .Config, .Data.Edit.*, .Objects.Columns*, .Objects.EditorObjects,
// .Objects.Exporting, .Objects.Visitors.*, .Tools.Import.*, and the maker's de.BrileTia.Core.*, .Data.SQL.Controller*, .Objects,
// .UI.Dialogs.ImportExport, .UI.Utilities, .Updater.Dialogs (stand-ins: empty namespaces of this compilation).
namespace de.BrileTia.Core.Comparer { }
namespace de.BrileTia.Core.Logging { }
namespace de.BrileTia.Core.Messaging { }
namespace de.BrileTia.Core.Objects { }
namespace de.BrileTia.Core.Resource { }
namespace de.BrileTia.Core.UI.Services { }
namespace de.BrileTia.Core.UI.Validator { }
namespace de.BrileTia.Data.SQL.Controller { }
namespace de.BrileTia.Data.SQL.Controller.JsonSerializer.Internal { }
namespace de.BrileTia.Objects { }
namespace de.BrileTia.PIM.BMEcat { }
namespace de.BrileTia.PIM.Config { }
namespace de.BrileTia.PIM.Data.Edit.Columns { }
namespace de.BrileTia.PIM.Data.Edit.SelectionData { }
namespace de.BrileTia.PIM.Editor.AuswahlDialoge { }
namespace de.BrileTia.PIM.Editor.DataStatusBar { }
namespace de.BrileTia.PIM.Editor.Dialogs { }
namespace de.BrileTia.PIM.Editor.Message { }
namespace de.BrileTia.PIM.Editor.Resources { }
namespace de.BrileTia.PIM.Objects.Columns { }
namespace de.BrileTia.PIM.Objects.Columns.ColumnRelation { }
namespace de.BrileTia.PIM.Objects.Columns.ColumnsDefaultImpl { }
namespace de.BrileTia.PIM.Objects.EditorObjects { }
namespace de.BrileTia.PIM.Objects.Exporting { }
namespace de.BrileTia.PIM.Objects.Visitors.Implementation.Editor { }
namespace de.BrileTia.PIM.Tools.Import.GLEI { }
namespace de.BrileTia.PIM.Tools.Import.StueckListe { }
namespace de.BrileTia.UI.Dialogs.ImportExport { }
namespace de.BrileTia.UI.Utilities { }
namespace de.BrileTia.Updater.Dialogs { }
