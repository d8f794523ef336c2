/*
 * Adds to DocumentBase only TypeNameString, mapped with Direction FromSQL; its setter raises a
 * change notice like the others.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Dokument mit dem Namen seiner Dokumentart (AddPimStringSelect).</summary>
    public class Document : DocumentBase
    {
        private string _TypeNameString;

        [Mappable(Direction = MapDirection.FromSQL)]
        public string TypeNameString
        {
            get { return _TypeNameString; }
            set
            {
                _TypeNameString = value;
                RaisePropertyChanged(nameof(TypeNameString));
            }
        }
    }
}
