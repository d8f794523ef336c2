namespace de.BrileTia.PIM.Editor
{
    using de.BrileTia.Core.Mapper;
    using de.BrileTia.Data.SQL.Builder;

    public abstract partial class ListViewModel<T, TValue>
    {
        #region Methods

        /// <summary>
        ///     Die Abfrage der Liste: alle Spalten der Tabelle von T. Ableitungen schränken ein, verknüpfen und sortieren.
        /// </summary>
        protected virtual SelectBuilder GetSelelectBuilder()
        {
            var table = new TableName(MappableObject.GetTableName(typeof(T)));
            return new SelectBuilder
            {
                Fields = table,
                From = table,
            };
        }

        /// <summary>
        ///     Zusätzliche Bedingung (Suche, Filter), die mit der Bedingung der Abfrage verknüpft wird; null = keine.
        /// </summary>
        protected virtual IWhereBuilder GetAdditionalWhere() => null;

        #endregion
    }
}
