/*
 * Builds one shared list of countries and hands it to the country combo box in each new instance
 * of this control. The list is built once and then reused by every later instance. It takes one
 * region per specific culture, keeps one entry per English name so a country spoken in several
 * languages shows once, and sorts the entries by display name.
 */
using de.BrileTia.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Controls
{
    /// <summary>
    /// Interaction logic for ArtikelPropEditorControl.xaml
    /// </summary>
    public partial class ArtikelPropEditorControl : UserControl
    {
        /// <summary>
        /// Static, so the list is shared by all instances. It stays null until the first
        /// constructor call fills it.
        /// </summary>
        static IEnumerable<RegionInfo> countries;

        public ArtikelPropEditorControl()
        {
            InitializeComponent();
            // Must run before the ItemsSource assignment, or the first instance would bind to
            // null.
            InitializeCountries();

            cbCountrySelect.ItemsSource = countries;
        }

        private static void InitializeCountries()
        {
            if (countries != null)
            {
                return;
            }

            var list = new List<RegionInfo>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                var r = new RegionInfo(culture.Name);
                if (!list.Contains(e => e.EnglishName == r.EnglishName))
                {
                    list.Add(r);
                }
            }

            // Read-only wrapper over the sorted copy, so the shared list cannot be changed through
            // the combo box's ItemsSource.
            countries = new ReadOnlyCollection<RegionInfo>(list.OrderBy(i => i.DisplayName).ToList());
        }
    }
}
