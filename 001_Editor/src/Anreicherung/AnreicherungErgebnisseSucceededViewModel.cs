/*
 * Lists the per-variation results of one AnreicherungResult, extended with SKU, article name and
 * supplier description, and offers a CSV export of them. GetSelelectBuilder extends the query that
 * the base list view model runs. It keeps the inherited fields, adds three joined columns, and
 * filters by the result's ID. The export command is a generic CSV command built over this view
 * model and created on first access.
 */
using System.Windows.Input;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.Objects;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.Objects;
using de.BrileTia.Core.Logging;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.UI.Dialogs.ImportExport;
using de.BrileTia.Data.SQL.Controller;
using de.BrileTia.Core.Resource;
using System.Windows;
using de.BrileTia.PIM.Objects;
using System.Windows.Controls;
using de.BrileTia.PIM.Editor.Windows;
using de.BrileTia.Metro.Dialogs.Views;
using System.Windows.Threading;
using de.BrileTia.UI.Dialogs.Inputs;
using de.BrileTia.Metro.Dialogs.Inputs;
using de.BrileTia.Tools;
using de.BrileTia.Core.Extension;
using de.BrileTia.PIM.Editor.Confirms;
using MahApps.Metro.IconPacks;
using de.BrileTia.Metro.Dialogs.ImportExport.Configs.CSV;
using Microsoft.Win32;
using de.BrileTia.Core.Controller;
using de.BrileTia.Mapping.Controller;
using MySqlConnector;
using de.BrileTia.Data.Tools;
using de.BrileTia.Logging;
using de.BrileTia.Logging.Targets;
using de.BrileTia.PIM.Editor.Objects.Config;
using System.Windows.Shell;
using MahApps.Metro.Controls.Dialogs;
using System.ComponentModel;
using System.Web;
using de.BrileTia.PIM.LLMBilderService;
using de.BrileTia.Data.SQL.Builder.Internal;
using de.BrileTia.PIM.Tools;
using System.Drawing.Imaging;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.LSDOTNETCOREUIMETRO.Dialogs.ImportExport.View;
using de.BrileTia.MetroFramework.UI.Controls.Serien.SerienEditor.Gruppen.ExportDialog;

namespace de.BrileTia.PIM.Editor
{
    public class AnreicherungErgebnisseSucceededViewModel : ListViewModel<AnreicherungVariationsResult, long>
    {
        public AnreicherungErgebnisseSucceededViewModel(AnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }

        public AnreicherungResult Anreicherung { get; }

        private CSVExportCommand<AnreicherungVariationsResult, long> _ExportCommand;
        public ICommand ExportCommand
        {
            get
            {
                // The command is built lazily and cached, so repeated binding reads return the
                // same object; it is constructed with this view model.
                if (_ExportCommand == null) _ExportCommand = new CSVExportCommand<AnreicherungVariationsResult, long>(this);
                return _ExportCommand;
            }
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            var result = base.GetSelelectBuilder();
            // The inherited field collection is nested inside a new one. SKU from
            // ArtikelVariation, Name from Artikel as Artikelname, and Description from Lieferant
            // as LieferantName are then appended, so the inherited columns stay in the result.
            result.Fields = new FieldCollection()
            {
                result.Fields,
                Field.FromMappableObject<ArtikelVariation, AnreicherungVariationsResult>("SKU", "SKU"),
                Field.FromMappableObject<Artikel, AnreicherungVariationsResult>("Name", "Artikelname"),
                Field.FromMappableObject<Lieferant, AnreicherungVariationsResult>("Description", "LieferantName"),
            };
            // The inherited FROM is left-joined to a nested join in which Artikel is joined with
            // Lieferant and then with ArtikelVariation. The outer join matches on the
            // ArtikelVariation to AnreicherungVariationsResult relation. Because every join is a
            // left join, a result row without a matching variation, article or supplier still
            // appears, with those columns null.
            result.From = new JoinBuilder()
            {
                Left = result.From,
                Join = Join.Left,
                Right = new JoinBuilder()
                {
                    Left = JoinBuilder.FromMappableRelation<Artikel, Lieferant>(Join.Left),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<ArtikelVariation>(),
                    On = FieldComparer.FromMappableRelation<ArtikelVariation, Artikel>(),
                },
                On = FieldComparer.FromMappableRelation<ArtikelVariation, AnreicherungVariationsResult>(),
            };
            // The filter is added last as an AND term, limiting rows to this run. Anreicherung.ID
            // is read here, so a null Anreicherung makes building the query throw.
            result.GetWhereAsAnd().Add(FieldValueComparer.FromMappableObject<AnreicherungVariationsResult>("AnreicherungID", Operator.Equal, Anreicherung.ID));

            return result;
        }
    }
}
