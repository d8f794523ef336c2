/*
 * Maps a row of the MerkmalType table through MerkmalTypeBase, which carries the table name, and
 * adds two columns. Each setter stores the value and raises PropertyChanged under the property's
 * name, even when the value has not changed.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public class MerkmalType : MerkmalTypeBase
    {
        private string _DefaultPimString;
        private long _StringSetID;

        /// <summary>
        /// Marked with the FromSQL mapping direction, while StringSetID below keeps the attribute's
        /// default direction.
        /// </summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public string DefaultPimString
        {
            get { return _DefaultPimString; }
            set
            {
                _DefaultPimString = value;
                RaisePropertyChanged(nameof(DefaultPimString));
            }
        }

        [Mappable]
        public long StringSetID
        {
            get { return _StringSetID; }
            set
            {
                _StringSetID = value;
                RaisePropertyChanged(nameof(StringSetID));
            }
        }
    }
}
