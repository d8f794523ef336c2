/*
 * Supplies an exception for failed value conversions and a base for helpers whose element is an
 * IDObject. The helper converts implicitly to its element's ID and stores an insert's result as
 * that ID.
 */
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using System;

namespace de.BrileTia.PIM.Tools.Import
{
    class TypeConversionException : Exception
    {
        /// <summary>
        /// The message shows the value together with its runtime type name, or "null".
        /// </summary>
        public TypeConversionException(object value, Type targetType) : base($"Kann wert '{value}'({value?.GetType().FullName ?? "null"}) nicht zu {targetType.FullName} wandeln!")
        {
        }
    }
    abstract class PKHelperBase<T> : HelperBase<T> where T : IDObject, new()
    {
        public static implicit operator long(PKHelperBase<T> hb)
        {
            return hb.Element.ID;
        }

        protected override void PostInsert(T element, long res, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            // The insert result is narrowed to int. Subclasses call this base first so the ID is
            // set before they use it.
            element.ID = (int)res;
        }
    }
}
