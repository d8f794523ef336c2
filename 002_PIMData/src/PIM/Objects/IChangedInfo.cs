/*
 * Nullable change time and user ID, filled through SetChangedInfo.
 */
using System;

namespace de.BrileTia.PIM.Objects
{
    public interface IChangedInfo
    {
        DateTime? ChangedAt { get; set; }

        long? ChangedBy { get; set; }

        void SetChangedInfo(User user);
    }
}
