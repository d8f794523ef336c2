using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Die Art eines Dokuments; ihre ID ist die ihres StringSets mit der Bezeichnung (<see cref="BezeichnungStringID"/>),
    /// so lesen Dokumente den Namen über ihre DokumentType-ID.
    /// </summary>
    [TableName("DocumentType")]
    public class DocumentType : IDObject
    {
        private string _BezeichnungString;

        /// <summary>Die ID kommt vom StringSet und wird geschrieben.</summary>
        [Mappable]
        [PrimaryKey(Generated = false)]
        public override long ID
        {
            get { return base.ID; }
            set { base.ID = value; }
        }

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

        /// <summary>Das StringSet der Bezeichnung (= <see cref="ID"/>).</summary>
        [Mappable("ID", Direction = MapDirection.FromSQL)]
        public long BezeichnungStringID
        {
            get { return ID; }
            set
            {
                ID = value;
                RaisePropertyChanged(nameof(BezeichnungStringID));
            }
        }
    }
}
