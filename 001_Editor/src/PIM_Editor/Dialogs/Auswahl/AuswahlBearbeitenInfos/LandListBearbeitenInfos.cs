/*
 * Describes the language (Land) list for the selection dialog: rows are picked by ID and shown
 * with their ID, designation, and ISO 2 and ISO 3 codes.
 */
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class LandListBearbeitenInfos : ListBearbeitenInfos
    {
        public LandListBearbeitenInfos() : this(null) { }

        /// <summary>
        /// A null blacklist uses the view model's parameterless constructor, and any other
        /// blacklist is passed on to it.
        /// </summary>
        public LandListBearbeitenInfos(IEnumerable<long> blacklist) :
            base(blacklist == null ? new LandListEditViewModel() : new LandListEditViewModel(blacklist))
        {
        }

        public override string SelectedValuePath => nameof(Land.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns() =>
            new[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), nameof(Land.ID)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("designation"), nameof(Land.Bezeichnung)),
                new AuswahlBaseColumnInfo("ISO 2", nameof(Land.Alpha2Code)),
                new AuswahlBaseColumnInfo("ISO 3", nameof(Land.Alpha3Code)),
            };
    }
}
