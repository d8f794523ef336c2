/*
 * Holds one text Value of the PIMString table for a pair of IDLand and IDStringSet. Both IDs carry
 * PrimaryKey, so together they form the row's key. Every setter raises PropertyChanged on each
 * assignment.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("PIMString")]
    public class PIMStringBase : MappableNotifyBase
    {
        private long _IDLand;
        private long _IDStringSet;
        private string _Value;

        [Mappable]
        [PrimaryKey]
        public long IDLand
        {
            get { return _IDLand; }
            set
            {
                _IDLand = value;
                RaisePropertyChanged(nameof(IDLand));
            }
        }

        /// <summary>
        /// This is the second part of the composite key, and its Relation ties it to the ID of
        /// StringSet.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(StringSet), nameof(StringSet.ID))]
        public long IDStringSet
        {
            get { return _IDStringSet; }
            set
            {
                _IDStringSet = value;
                RaisePropertyChanged(nameof(IDStringSet));
            }
        }

        [Mappable]
        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }
    }
}
