namespace de.BrileTia.PIM.Objects
{
    public static class UserHelper
    {
        /// <summary>Ob die Rolle <paramref name="have"/> mindestens die Rechte von <paramref name="min"/> hat.</summary>
        public static bool CheckAccess(this UserRole have, UserRole min)
        {
            return have >= min;
        }
    }
}
