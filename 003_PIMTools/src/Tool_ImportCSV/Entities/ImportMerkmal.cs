/*
 * Extends MerkmalBase with a localized name, mapped from the column "LokaliserterName" with read
 * direction only. Every assignment raises a change notification for LokalisierterName, even when
 * the value is unchanged.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class ImportMerkmal
        : MerkmalBase
    {
        private string _LokalisierterName;
        [Mappable("LokaliserterName", Direction = MapDirection.Read)]
        public string LokalisierterName
        {
            get
            {
                return _LokalisierterName;
            }
            set
            {
                _LokalisierterName = value;
                RaisePropertyChanged(nameof(LokalisierterName));
            }
        }
    }
}
