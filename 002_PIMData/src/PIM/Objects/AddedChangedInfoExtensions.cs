namespace de.BrileTia.PIM.Objects
{
    public static class AddedChangedInfoExtensions
    {
        /// <summary>Setzt AddedAt/AddedBy, wenn das Objekt <see cref="IAddedInfo"/> ist.</summary>
        public static bool TrySetAddedInfo(this object obj, User user)
        {
            if (obj is IAddedInfo info)
            {
                info.SetAddedInfo(user);
                return true;
            }
            return false;
        }

        /// <summary>Setzt ChangedAt/ChangedBy, wenn das Objekt <see cref="IChangedInfo"/> ist.</summary>
        public static bool TrySetChangedInfo(this object obj, User user)
        {
            if (obj is IChangedInfo info)
            {
                info.SetChangedInfo(user);
                return true;
            }
            return false;
        }
    }
}
