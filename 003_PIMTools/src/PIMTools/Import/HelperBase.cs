/*
 * Finds or creates one database row of type T on first use and caches it. On first access, Element
 * runs the subclass's select. If that returns nothing, the subclass builds a new element, which
 * gets added info (unless it is a User), is inserted, and is passed to PostInsert. All of this
 * runs on the shared transaction if one was set, otherwise on a new one. PostLoad then runs once
 * on whichever element was loaded or inserted, and later reads return the cached object.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;

namespace de.BrileTia.PIM.Tools.Import
{
    abstract class HelperBase<T> where T : MappableObject, new()
    {
        private readonly object accessLock = new object();

        protected HelperBase()
        {

        }

        public ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ConnectionTransactionPair
        {
            get; private set;
        }


        /// <summary>
        /// Cached result; null until the first Element access, then filled by the select or by
        /// HandleInsert.
        /// </summary>
        T _Element = null;
        public T Element
        {
            get
            {
                // The lock makes concurrent first accesses run the select and any insert only once
                // per helper instance.
                lock (accessLock)
                {
                    if (_Element == null)
                    {

                        // A pair set through SetConnetionAndTransaction must be in place before
                        // the first access; once the element is cached, a later pair does not
                        // change it.
                        if (ConnectionTransactionPair != null)
                            _Element = ConnectionTransactionPair.ExecuteMapSingle<T>(GetSelectBuilderForExisting());
                        else
                            _Element = ConnectionHandler.SqlExecuteMapSingle<T>(GetSelectBuilderForExisting());

                        if (_Element == null)
                        {

                            if (ConnectionTransactionPair != null)
                                HandleInsert(ConnectionTransactionPair);
                            else
                                ConnectionHandler.SqlUseTransaction(HandleInsert);

                        }
                        PostLoad(_Element);
                    }
                }
                return _Element;
            }
        }

        internal abstract SelectBuilder GetSelectBuilderForExisting();

        /// <summary>
        /// Converting a helper to T reads Element, so the conversion itself may run a select and an
        /// insert.
        /// </summary>
        public static implicit operator T(HelperBase<T> hb)
        {
            return hb.Element;
        }

        protected abstract T GetInsertElement(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair);

        protected virtual InsertIntoBuilder GetInsertBuilder(T element)
        {
            return element.ToVerifiedInsertBuilder();
        }

        /// <summary>
        /// Forces the load-or-insert and reports whether an element is now cached.
        /// </summary>
        public bool EnsureExists()
        {
            return Element != null;
        }

        public void SetConnetionAndTransaction(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            ConnectionTransactionPair = ctpair;
        }

        protected virtual T InsertNewElement()
        {
            T element = (T)Activator.CreateInstance(typeof(T));
            ConnectionHandler.SqlExecuteNonQuery(element.ToVerifiedInsertBuilder());
            return element;
        }

        protected virtual void PostInsert(T element, long res, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {

        }

        void HandleInsert(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {

            _Element = GetInsertElement(ctpair);
            // Added info is set before the insert builder is made, so it becomes part of the
            // inserted row; User elements are left as they are.
            if (_Element is IAddedInfo ai && !(_Element is User))
                ToolHelper.SetAddedInfo(ai);
            // Whatever ExecuteNonQuery returns is handed to PostInsert unchanged for subclasses to
            // use.
            long res = ctpair.ExecuteNonQuery(GetInsertBuilder(_Element));
            PostInsert(_Element, res, ctpair);
        }

        protected virtual void PostLoad(T element)
        {

        }
    }
}
