/*
 * Base for records keyed by one long ID whose setter raises a change notice; equality and hashing
 * follow that ID.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Datensatz mit der ID als Primärschlüssel; gleich sind zwei Objekte desselben Typs mit derselben ID.</summary>
    public abstract class IDObject : MappableNotifyBase, IIDObject
    {
        private long _ID;

        [Mappable]
        public virtual long ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                RaisePropertyChanged(nameof(ID));
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // ID 0 equals only the same instance; types must match exactly, so a Land and a GLN
            // both with ID 5 differ, while two Land objects with ID 5 are equal.
            return obj is IDObject other && other.GetType() == GetType() && ID != 0 && other.ID == ID;
        }

        public override int GetHashCode()
        {
            // ID 0 uses the reference hash, so the hash changes when an ID is first set.
            return ID == 0 ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this) : ID.GetHashCode();
        }
    }
}
