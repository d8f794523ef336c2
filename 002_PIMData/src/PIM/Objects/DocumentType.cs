using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Die Art eines Dokuments; die Bezeichnung steht im StringSet <see cref="BezeichnungStringID"/>.</summary>
    [TableName("DocumentType")]
    public class DocumentType : IDObject
    {
        private string _BezeichnungString;
        private long _BezeichnungStringID;

        /// <summary>Der Text des StringSets (AddPimStringSelect).</summary>
        [Mappable(Direction = MapDirection.FromSQL)]
        public string BezeichnungString
        {
            get { return _BezeichnungString; }
            set
            {
                _BezeichnungString = value;
                RaisePropertyChanged(nameof(BezeichnungString));
            }
        }

        [Mappable]
        public long BezeichnungStringID
        {
            get { return _BezeichnungStringID; }
            set
            {
                _BezeichnungStringID = value;
                RaisePropertyChanged(nameof(BezeichnungStringID));
            }
        }
    }
}
