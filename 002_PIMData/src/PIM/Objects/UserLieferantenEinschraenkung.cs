/*
 * Links a user to one supplier for the limit chosen in User.LimitSupplierAccess. Both IDs carry
 * PrimaryKey, so the pair of supplier and user forms the row key. The two Relations point at the
 * ID of LieferantBase and the ID of User.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("UserLieferantenEinschraenkung")]
    public class UserLieferantenEinschraenkung : MappableNotifyBase
    {
        private long _IDLieferant;
        private long _IDUser;

        [Mappable]
        [PrimaryKey]
        [Relation(typeof(LieferantBase), nameof(LieferantBase.ID))]
        public long IDLieferant
        {
            get { return _IDLieferant; }
            set
            {
                _IDLieferant = value;
                RaisePropertyChanged(nameof(IDLieferant));
            }
        }

        [Mappable]
        [PrimaryKey]
        [Relation(typeof(User), nameof(User.ID))]
        public long IDUser
        {
            get { return _IDUser; }
            set
            {
                _IDUser = value;
                RaisePropertyChanged(nameof(IDUser));
            }
        }
    }
}
