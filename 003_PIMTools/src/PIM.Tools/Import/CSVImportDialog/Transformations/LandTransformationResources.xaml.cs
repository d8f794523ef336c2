/*
 * Holds the XAML resources for the country mapping, including its edit template. A single instance
 * is created in a static field, and the private constructor prevents any further ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Tools.Import.CSVImportDialog.Transformations
{
    /// <summary>
    /// Interaktionslogik für LandTransformationResources.xaml
    /// </summary>
    public partial class LandTransformationResources : ResourceDictionary
    {
        #region Public Fields

        public static readonly LandTransformationResources Instance = new LandTransformationResources();

        #endregion Public Fields

        #region Private Constructors

        private LandTransformationResources()
        {
            InitializeComponent();
        }

        #endregion Private Constructors
    }
}
