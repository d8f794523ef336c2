/*
 * A generic list view model loads its items lazily: reading Items while it is null, loading is
 * allowed and the designer is not running returns an empty collection at once and starts a
 * background load. That load builds a query from GetSelelectBuilder, GetAdditionalWhere and a
 * default row limit. It maps the rows into a separate collection and also counts the total rows,
 * then publishes both. Reload, SearchText and enabling CanLoad clear Items so that the next read
 * loads again. Each new load cancels the token of the one before, and a cancelled load publishes
 * nothing. Subclasses shape the query and the result through the virtual hooks, and LoadTask turns
 * LoadedEvent into an awaitable task.
 */
#pragma warning disable 1591

namespace de.BrileTia.PIM.Editor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Core;
    using Core.Mapper;
    using Core.Threading;
    using Core.UI;
    using de.BrileTia.Data;
    using de.BrileTia.Data.SQL.Builder;
    using Metro.Dialogs;
    using MySqlConnector;

    using Metro.Dialogs.ImportExport;

    using UI;

    public abstract partial class ListViewModel<T, TValue> : NotifyBase, IItemsList<T, TValue>, ISearchableItemsList, IIsLoading, IHaveExportCommand, IReload
        where T : IMappableNotifyPropertyChanged, new()
    {
        #region Fields

        /// <summary>
        /// When false, reading Items never starts a load; the constructor sets it to true.
        /// </summary>
        private bool _CanLoad;

        /// <summary>
        ///     Gets The DummyItem-Instance.
        /// </summary>
        private T _DummyItem;

        private bool _IsLoading;

        private ObservableCollection<T> _Items;

        private string _SearchText;

        private T _SelectedItem;

        private TValue _SelectedValue;

        private ToggleISelectableObjectsCommand _ToggleSelection;

        private long _TotalItemCount;

        /// <summary>
        /// Holds only the source of the most recent load, so cancelling it stops that load and
        /// leaves later ones alone.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        #endregion

        #region Constructors and Destructors

        public ListViewModel()
        {
            // Loading is allowed from the start, so the first read of Items queries the database,
            // and the 10000-row default limit applies unless a subclass overrides it.
            this._CanLoad = true;
            this.AddLimitToSelectBuilder = true;
            this.ExportCommand = new CSVExportCommandMappable<T, TValue>(this);
        }

        #endregion

        #region Events

        /// <summary>
        ///     Gets called wenn sich der Status IsLoading ändert
        /// </summary>
        public event LSValueEventHandler<IIsLoading, bool> IsLoadingChanged;

        /// <summary>
        ///     Gets called by ItemsProperty is set to a not null value
        /// </summary>
        public event EventHandler LoadedEvent;

        public event EventHandler<T> SelectedItemChangedEvent;

        #endregion

        #region Public Properties

        /// <summary>
        /// Turning loading on drops the list so the next read reloads it. Turning it off cancels a
        /// running load and clears IsLoading directly, because a cancelled load's finally block
        /// does not reset it.
        /// </summary>
        public bool CanLoad
        {
            get => this._CanLoad;
            set
            {
                this._CanLoad = value;
                this.RaisePropertyChanged(nameof(this.CanLoad));
                if (value)
                {
                    this.Items = null;
                }
                else
                {
                    this.cancellationTokenSource?.Cancel();
                    this.IsLoading = false;
                }
            }
        }

        public ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ConnectionTransactionPair { get; set; }

        /// <summary>
        ///     Gets The ExportCommand-ICommand.
        /// </summary>
        public ICommand ExportCommand { get; }

        /// <summary>
        /// Every set raises both the property change and IsLoadingChanged, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsLoading
        {
            get => this._IsLoading;
            set
            {
                this._IsLoading = value;
                this.RaisePropertyChanged(nameof(this.IsLoading));
                this.IsLoadingChanged?.Invoke(this, value);
            }
        }

        public ObservableCollection<T> Items
        {
            get
            {
                // The collection returned here stays empty; the loaded items arrive later as a new
                // instance through the setter, so consumers must watch the Items property rather
                // than this first collection.
                if (this._Items == null && !this.IsInDesignMode() && this.CanLoad)
                {
                    this._Items = new ObservableCollection<T>();
                    this.IsLoading = true;
                    // Cancels any load still running before a new one starts, so only the newest
                    // result is published.
                    this.cancellationTokenSource?.Cancel();
                    this.cancellationTokenSource = new CancellationTokenSource();
                    var token = this.cancellationTokenSource.Token;
                    // The token is also passed to Task.Run, so a load cancelled before it starts
                    // never runs.
                    Task.Run(() => this.LoadItemsAndCount(token), token);
                }

                return this._Items;
            }
            set
            {
                // Runs on the loading thread when a load finishes. Any set, including null, calls
                // OnItemsChanged, raises the change and fires LoadedEvent; a null value only loads
                // again once Items is read.
                this._Items = value;
                this.OnItemsChanged(this._Items);
                this.RaisePropertyChanged(nameof(this.Items));
                this.LoadedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public string SearchText
        {
            get => this._SearchText;
            set
            {
                this._SearchText = value;
                this.RaisePropertyChanged(nameof(this.SearchText));
                // Any set, even to the same text, discards the list and so triggers a new query on
                // the next read of Items.
                this.Items = null;
            }
        }

        /// <summary>
        ///     Gets The SelectedItem-List of T.
        /// </summary>
        public virtual T SelectedItem
        {
            get => this._SelectedItem;
            set
            {
                // The previous item is kept for the SelectedItemChanged hook, which runs after
                // SelectedItemChangedEvent.
                var oldItem = this._SelectedItem;
                this._SelectedItem = value;
                this.RaisePropertyChanged(nameof(this.SelectedItem));
                this.SelectedItemChangedEvent?.Invoke(this, value);
                this.SelectedItemChanged(oldItem, value);
            }
        }

        public virtual TValue SelectedValue
        {
            get => this._SelectedValue;
            set
            {
                this._SelectedValue = value;
                this.RaisePropertyChanged(nameof(this.SelectedValue));
            }
        }

        /// <summary>
        /// The getter is always true, so a checkbox bound here acts as a toggle. Unchecking selects
        /// all items when fewer than half are selected and deselects all otherwise. With 5 items
        /// and 2 selected, 2 &lt; 2.5, so all are selected; with 4 items and 2 selected, 2 &lt; 2
        /// is false, so all are cleared.
        /// </summary>
        public bool ToggleSelectAllItemsIsChecked
        {
            get => true;
            set
            {
                if (!value)
                {
                    // This only acts when the item type implements ISelectableIDObject; otherwise
                    // only the change notification is raised.
                    if (this.Items is IEnumerable<ISelectableIDObject> enumerable)
                    {
                        var c = 0;
                        var cSelected = 0;
                        foreach (var item in enumerable)
                        {
                            if (item.IsSelected)
                            {
                                cSelected++;
                            }

                            c++;
                        }

                        var isToSelect = cSelected < (c / 2.0);
                        foreach (var item in enumerable)
                        {
                            item.IsSelected = isToSelect;
                        }
                    }
                }

                this.RaisePropertyChanged(nameof(this.ToggleSelectAllItemsIsChecked));
            }
        }

        public ToggleISelectableObjectsCommand ToggleSelection
        {
            get
            {
                if (this._ToggleSelection == null)
                {
                    // The command is created once, on first access. It throws when T is not an
                    // ISelectableObject, and it reads Items through a delegate so it always sees
                    // the current collection.
                    if (!typeof(ISelectableObject).IsAssignableFrom(typeof(T)))
                    {
                        throw new InvalidOperationException($"{typeof(T)} is not of type {typeof(ISelectableObject)}");
                    }

                    this._ToggleSelection = new ToggleISelectableObjectsCommand(() => this.Items as IEnumerable<ISelectableObject>);
                }

                return this._ToggleSelection;
            }
        }

        /// <summary>
        ///     Gets The Number-int of T
        /// </summary>
        public long TotalItemCount
        {
            get => this._TotalItemCount;
            // Only CountTotalItems writes this, and only for a load that was not cancelled.
            private set
            {
                this._TotalItemCount = value;
                this.RaisePropertyChanged(nameof(this.TotalItemCount));
            }
        }

        IEnumerable<T> IItemsList<T, TValue>.Items => this.Items;

        IEnumerable IItemsList.Items => this.Items;

        INotifyPropertyChanged IItemsList.SelectedItem => this.SelectedItem;

        object IItemsList.SelectedValue
        {
            get => this.SelectedValue;
            // The cast throws when the given object is not a TValue.
            set => this.SelectedValue = (TValue)value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// When true and the query has no limit of its own, GetSelectBuilderInternal caps it at
        /// 10000 rows.
        /// </summary>
        protected virtual bool AddLimitToSelectBuilder { get; }

        /// <summary>
        ///     Gets The DummyItem-Instance.
        /// </summary>
        protected virtual T DummyItem
        {
            get
            {
                if (this._DummyItem == null)
                {
                    // Created once with the parameterless constructor on first use and reused
                    // afterwards.
                    this._DummyItem = new T();
                }

                return this._DummyItem;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether TotalItemCount is affected by the <see cref="GetAdditionalWhere" /> value
        /// </summary>
        protected virtual bool TotalCountUsesFilter => true;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     This is used to check if the item is fine to add to the List
        /// </summary>
        /// <param name="element">Element to check and add to the Base</param>
        public virtual bool ItemPreAdd(T element, ObservableCollection<T> list) => true;

        /// <summary>
        /// The task completes on the next LoadedEvent, or at once when Items already holds elements
        /// or no load is running. Reading Items here may itself start a load. The handler
        /// unsubscribes after its first call, so the task completes only once.
        /// </summary>
        public Task LoadTask()
        {
            var tcs = new TaskCompletionSource<object>();
            this.LoadedEvent += Handler;
            if (this.Items != null && (this.Items.Count > 0 || !this.IsLoading))
            {
                Handler(this, EventArgs.Empty);
            }

            return tcs.Task;

            void Handler(object sender, EventArgs args)
            {
                tcs.SetResult(null);
                this.LoadedEvent -= Handler;
            }
        }

        public void Reload()
        {
            this.Items = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The command is built only when the caller's field is still null, so the caller caches
        /// it. It runs only for a non-null item; a null text from the selector clears the
        /// clipboard.
        /// </summary>
        protected virtual ICommand CopyValueCommandBase(ref RelayICommand<T> cmdVar, Func<T, string> selector)
        {
            if (cmdVar == null)
            {
                cmdVar = new RelayICommand<T>(p => p != null, p =>
                {
                    var msg = selector(p);
                    if (msg == null)
                    {
                        Clipboard.Clear();
                    }
                    else
                    {
                        Clipboard.SetText(msg);
                    }
                });
            }

            return cmdVar;
        }

        /// <summary>
        /// The default combines the query's own condition with the additional condition by AND.
        /// </summary>
        protected virtual WhereCollection GetNewAdditionalDataJoinWhere() => new AndWhere();

        /// <summary>
        ///     Performs the SELECT
        /// </summary>
        /// <param name="sb">SelectBuilder</param>
        protected virtual void Map(SelectBuilder sb, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> connectionTransactionPair, Func<T, bool> withEachCallback)
        {
            // LoadItems passes a callback that returns false once cancellation is requested.
            connectionTransactionPair.ExecuteMap<T>(sb, withEachCallback);
        }

        protected virtual void OnItemsChanged(ObservableCollection<T> items)
        {
        }

        protected virtual void PostLoad(ObservableCollection<T> list)
        {
        }

        protected virtual SelectBuilder PrepareCommandForCounting(SelectBuilder sb)
        {
            // Works on a copy so that the loading query keeps its limit and order.
            sb = sb.CloneProperties();
            sb.Limit = null;
            sb.OrderBy = null;

            if (!this.TotalCountUsesFilter)
            {
                sb.Where = null;
            }

            // A query with HAVING is wrapped as a subquery aliased "tab", and its result rows are
            // counted, so the count matches the rows the query returns.
            if (sb.Having != null)
            {
                sb = new SelectBuilder { Fields = Count.All, From = new SubqueryField(sb, "tab") };
            }
            else
            {
                sb.Fields = Count.All;
            }

            return sb;
        }

        protected virtual void SelectedItemChanged(T oldItem, T newItem)
        {
        }

        /// <summary>
        ///     Retrieves the number of Elemente in SQL-Database
        /// </summary>
        /// <param name="sb">SelectBuilder</param>
        private void CountTotalItems(SelectBuilder sb, CancellationToken token)
        {
            // A subclass may return null here to skip counting; TotalItemCount then keeps its old
            // value.
            sb = this.PrepareCommandForCounting(sb);
            if (sb == null)
            {
                return;
            }

            if (!token.IsCancellationRequested)
            {
                long val;
                // Without a shared executor the count goes through ConnectionHandler; otherwise it
                // uses the same executor as the load.
                if (this.ConnectionTransactionPair == null)
                {
                    val = ConnectionHandler.SqlExecuteScalar<long>(sb);
                }
                else
                {
                    val = this.ConnectionTransactionPair.ExecuteScalar<long>(sb);
                }

                if (!token.IsCancellationRequested)
                {
                    this.TotalItemCount = val;
                }
            }
        }

        private SelectBuilder GetSelectBuilderInternal()
        {
            // A null builder ends the load with nothing published. If the query has condition A
            // and GetAdditionalWhere returns B, the result is AND(A, B) with the default combiner;
            // if only B exists, B is used directly.
            var sb = this.GetSelelectBuilder();
            if (sb == null)
            {
                return null;
            }

            var where = this.GetAdditionalWhere();
            if (where != null)
            {
                if (sb.Where != null)
                {
                    var wc = this.GetNewAdditionalDataJoinWhere();
                    wc.Add(sb.Where);
                    wc.Add(where);
                    where = wc;
                }

                sb.Where = where;
            }

            if (sb.Limit == null && this.AddLimitToSelectBuilder)
            {
                sb.Limit = new Limit(10000);
            }

            return sb;
        }

        /// <summary>
        ///     Führt die Datenbankabfrage aus und wählt die MySQLDataReader entsprechend aus.
        /// </summary>
        private void LoadItems(SelectBuilder sb, CancellationToken token)
        {
            // Items are collected in a separate list and published only at the end, so views never
            // see a partial result; ItemPreAdd receives this partial list.
            var tmp = new ObservableCollection<T>();
            if (this.ConnectionTransactionPair == null)
            {
                ConnectionHandler.SqlUseTransaction(ctpair => this.Map(sb, ctpair, Map));
            }
            else
            {
                this.Map(sb, this.ConnectionTransactionPair, Map);
            }

            bool Map(T e)
            {
                if (this.ItemPreAdd(e, tmp))
                {
                    tmp.Add(e);
                }

                // Returning false tells the mapper to stop once this load is cancelled.
                return !token.IsCancellationRequested;
            }

            // PostLoad and publishing are both skipped for a cancelled load, so results from an
            // outdated load are dropped.
            if (!token.IsCancellationRequested)
            {
                this.PostLoad(tmp);
            }

            if (!token.IsCancellationRequested)
            {
                this.Items = tmp;
            }
        }

        private void LoadItemsAndCount(CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var sb = this.GetSelectBuilderInternal();
                if (sb == null)
                {
                    return;
                }

                // Without a shared executor, the load and the count run in parallel on separate
                // tasks; with one, they run one after the other against that executor.
                if (this.ConnectionTransactionPair == null)
                {
                    var tload = Task.Run(() =>
                    {
                        this.LoadItems(sb, token);
                    });
                    var ttotalCount = Task.Run(() =>
                    {
                        this.CountTotalItems(sb, token);
                    });
                    // WaitAll throws an AggregateException, which the catch below shows with its
                    // innermost message first.
                    Task.WaitAll(tload, ttotalCount);
                }
                else
                {
                    Task.Run(() =>
                    {
                        this.LoadItems(sb, token);
                        this.CountTotalItems(sb, token);
                    }).Wait();
                }
            }
            catch (Exception exc)
            {
                TaskHelper.ExecuteInSTAThread(() => MetroMessageBox.Show(exc.GetMostInnerException().Message + Environment.NewLine + exc, AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error));
            }
            finally
            {
                // A cancelled load leaves IsLoading to the newer load or to the CanLoad setter;
                // otherwise it is cleared on the UI dispatcher.
                if (!token.IsCancellationRequested)
                {
                    Application.Current.Dispatcher.InvokeAsync(() => this.IsLoading = false);
                }
            }
        }

        #endregion
    }
}
