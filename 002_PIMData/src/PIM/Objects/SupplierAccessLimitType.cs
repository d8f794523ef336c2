namespace de.BrileTia.PIM.Objects
{
    /// <summary>Wie <see cref="UserLieferantenEinschraenkung"/> den Zugriff eines Benutzers auf Lieferanten einschränkt.</summary>
    public enum SupplierAccessLimitType
    {
        /// <summary>Keine Einschränkung.</summary>
        None = 0,
        Nothing = None,

        /// <summary>Nur die eingetragenen Lieferanten.</summary>
        WhiteList = 1,
        Write = WhiteList,

        /// <summary>Alle außer den eingetragenen Lieferanten.</summary>
        BlackList = 2,
        Read = BlackList,
    }
}
