/*
 * Nullable added time and user ID, filled through SetAddedInfo.
 */
using System;

namespace de.BrileTia.PIM.Objects
{
    public interface IAddedInfo
    {
        DateTime? AddedAt { get; set; }

        long? AddedBy { get; set; }

        void SetAddedInfo(User user);
    }
}
