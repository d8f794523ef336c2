/*
 * Enumerates country-code conversions for CSV import transformations; each description names the
 * source and target format.
 */
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Tools.Import.CSVImportDialog.Transformations
{
    public enum LandTransformationMode
    {
        /// <summary>
        /// All six ordered pairs of the three formats appear once, none mapping a format to itself.
        /// </summary>
        [LSDescription("Alpha-2 Code -> Alpha-3 Code")]
        Alpha2ToAlpa3,
        [LSDescription("Alpha-2 Code -> Bezeichnung/Name")]
        Alpha2ToName,
        [LSDescription("Alpha-3 Code -> Alpha-2 Code")]
        Alpha3ToAlpa2,
        [LSDescription("Alpha-3 Code -> Bezeichnung/Name")]
        Alpha3ToName,
        [LSDescription("Bezeichnung/Name -> Alpha-2 Code")]
        NameToAlpha2,
        [LSDescription("Bezeichnung/Name -> Alpha-3 Code")]
        NameToAlpha3
    }
}
