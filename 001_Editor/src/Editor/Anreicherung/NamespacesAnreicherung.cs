// Namespaces that the Anreicherung screens import although nothing of them is used: the Editor's own .AuswahlDialoge, .Confirms,
// .DataStatusBar, .Dialogs, .Message, .Objects.Config, .Resources, .Windows, .Anreicherung.MissingGTINs, PIM's .BMEcat, .Config,
// .Data.Edit.*, .LLMBilderService, .Objects.Columns*, .Objects.EditorObjects, .Objects.Exporting, .Objects.Visitors.*, .Tools.Import.*,
// and the maker's de.BrileTia.Core.*, .Data.*, .Logging*, .Mapping.Controller, .Metro.Dialogs.*, .MetroFramework.*, .Objects, .Tools,
// .UI.Dialogs.*, .UI.Utilities, .Updater.Dialogs, LSDOTNETCOREUIMETRO (stand-ins: empty namespaces of this compilation).
namespace de.BrileTia.Core.Comparer { }
namespace de.BrileTia.Core.Controller { }
namespace de.BrileTia.Core.Logging { }
namespace de.BrileTia.Core.Messaging { }
namespace de.BrileTia.Core.Objects { }
namespace de.BrileTia.Core.Resource { }
namespace de.BrileTia.Core.UI.Services { }
namespace de.BrileTia.Core.UI.Validator { }
namespace de.BrileTia.Data.SQL.Builder.Internal { }
namespace de.BrileTia.Data.SQL.Controller { }
namespace de.BrileTia.Data.SQL.Controller.JsonSerializer.Internal { }
namespace de.BrileTia.Data.Tools { }
namespace de.BrileTia.LSDOTNETCOREUIMETRO.Dialogs.ImportExport.View { }
namespace de.BrileTia.Logging { }
namespace de.BrileTia.Logging.Targets { }
namespace de.BrileTia.Mapping.Controller { }
namespace de.BrileTia.Metro.Dialogs.ImportExport.Configs.CSV { }
namespace de.BrileTia.Metro.Dialogs.Inputs { }
namespace de.BrileTia.Metro.Dialogs.Views { }
namespace de.BrileTia.MetroFramework.UI.Controls.Serien.SerienEditor.Gruppen.ExportDialog { }
namespace de.BrileTia.Objects { }
namespace de.BrileTia.PIM.BMEcat { }
namespace de.BrileTia.PIM.Config { }
namespace de.BrileTia.PIM.Data.Edit.Columns { }
namespace de.BrileTia.PIM.Data.Edit.SelectionData { }
namespace de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs { }
namespace de.BrileTia.PIM.Editor.AuswahlDialoge { }
namespace de.BrileTia.PIM.Editor.Confirms { }
namespace de.BrileTia.PIM.Editor.DataStatusBar { }
namespace de.BrileTia.PIM.Editor.Dialogs { }
namespace de.BrileTia.PIM.Editor.Message { }
namespace de.BrileTia.PIM.Editor.Objects.Config { }
namespace de.BrileTia.PIM.Editor.Resources { }
namespace de.BrileTia.PIM.Editor.Windows { }
namespace de.BrileTia.PIM.LLMBilderService { }
namespace de.BrileTia.PIM.Objects.Columns { }
namespace de.BrileTia.PIM.Objects.Columns.ColumnRelation { }
namespace de.BrileTia.PIM.Objects.Columns.ColumnsDefaultImpl { }
namespace de.BrileTia.PIM.Objects.EditorObjects { }
namespace de.BrileTia.PIM.Objects.Exporting { }
namespace de.BrileTia.PIM.Objects.Visitors.Implementation.Editor { }
namespace de.BrileTia.PIM.Tools.Import.GLEI { }
namespace de.BrileTia.PIM.Tools.Import.StueckListe { }
namespace de.BrileTia.Tools { }
namespace de.BrileTia.UI.Dialogs.ImportExport { }
namespace de.BrileTia.UI.Dialogs.Inputs { }
namespace de.BrileTia.UI.Utilities { }
namespace de.BrileTia.Updater.Dialogs { }
