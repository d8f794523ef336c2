namespace de.BrileTia.PIM.Objects
{
    /// <summary>Rollen aufsteigend nach Rechten: eine Rolle darf alles, was eine kleinere darf (<see cref="UserHelper.CheckAccess"/>).</summary>
    public enum UserRole
    {
        None = 0,
        Guest = 1,
        Normal = 2,
        Benutzer = Normal,
        Employee = Normal,
        LAND = 3,
        RG_Anreicherung = 4,
        Editor = 5,
        Import = 6,
        PIMConfigurator = 7,
        Moderator = 8,
        Admin = 9,
        Administrator = Admin,
        SERVICE = 10,
    }
}
