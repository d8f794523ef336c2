/*
 * Builds a selection dialog for enrichment endpoints. The dialog takes its title from the
 * localized string "endpoint" and gets its list layout from AnreicherungEndpointAuswahlInfo. That
 * info object uses an AnreicherungEndpointEditListViewModel as its data source, takes ID as the
 * selected value and supplies the grid columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using de.BrileTia.Core;
using de.BrileTia.Core.Comparer;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using de.BrileTia.UI.Converter;
using de.BrileTia.UI.Utilities;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    using Objects = de.BrileTia.PIM.Objects;
    internal class AnreicherungEndpointAuswahlDialog : AuswahlDialog<Objects.Anreicherung.AnreicherungEndpoint>
    {
        public AnreicherungEndpointAuswahlDialog() : base(AppEx.AppFindString("endpoint"), false, WindowStartupLocation.CenterOwner, true)
        { }

        /// <summary>
        /// Each read of this property creates a new info object, and with it a new list view model.
        /// </summary>
        public override AuswahlInfos AuswahlInfos => new AnreicherungEndpointAuswahlInfo();
    }

    internal class AnreicherungEndpointAuswahlInfo : AuswahlInfos
    {
        public AnreicherungEndpointAuswahlInfo() : base(new AnreicherungEndpointEditListViewModel())
        {

        }   

        /// <summary>
        /// The value of a selection is read through the endpoint's ID property path.
        /// </summary>
        public override string SelectedValuePath => nameof(Objects.Anreicherung.AnreicherungEndpoint.ID);

        /// <summary>
        /// Columns are yielded lazily in this order: designation, format, server, path, username.
        /// Each header is a localized string.
        /// </summary>
        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("designation"), nameof(Objects.Anreicherung.AnreicherungEndpoint.Designation));
            // This column uses an explicit Binding so that the Type enum value passes through
            // EnumValueToStringConverter before it is shown.
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("format"), new Binding(nameof(Objects.Anreicherung.AnreicherungEndpoint.Type))
            {
                Converter = LSValueConverter<EnumValueToStringConverter>.Instance
            });
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("server"), nameof(Objects.Anreicherung.AnreicherungEndpoint.Server));
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("path"), nameof(Objects.Anreicherung.AnreicherungEndpoint.Path));
            yield return new AuswahlBaseColumnInfo(AppEx.AppFindString("username"), nameof(Objects.Anreicherung.AnreicherungEndpoint.User));
        }
    }
}
