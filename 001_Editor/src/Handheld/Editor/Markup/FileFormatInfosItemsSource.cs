using de.BrileTia.PIM.Objects;
using System;
using System.Windows.Markup;

namespace de.BrileTia.PIM.Editor.Markup
{
    /// <summary>
    /// Markup extension that returns the file format infos
    /// </summary>
    public sealed class FileFormatInfosItemsSource : MarkupExtension
    {
        /// <summary>
        /// Returns FileFormatInfos.Infos for use as a XAML items source. The serviceProvider
        /// argument is ignored.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return FileFormatInfos.Infos;
        }
    }
}
