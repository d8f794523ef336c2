/*
 * Merges one record into a chosen target record of the same type and then deletes the source.
 * Execute lets the subclass pick the target through SelectTarget, applies the source's values to
 * the target in memory and shows the resulting field changes for confirmation. It then works on a
 * background task in one transaction: it updates the target, copies the source's Merkmal links
 * that the target lacks, runs the subclass hook AdditionalMerge and deletes the source. The
 * owner's item list and loading flag are reached only through the delegates passed to the
 * constructor.
 */
using de.BrileTia.Core.Information;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Core.Mapper;
using System;
using System.Threading.Tasks;
using System.Windows;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System.Linq;
using de.BrileTia.Core;
using System.Collections.ObjectModel;
using System.Text;
using de.BrileTia.Core.UI;

namespace de.BrileTia.PIM.Editor
{
    abstract class MergeCommandBase<T, M>
        : CommandBase<T>
        where T : IDAddedChangedObject
        where M : HasMerkmalBase
    {
        #region Fields

        private readonly Func<ObservableCollection<T>> getItems;
        private readonly Action<bool> setIsLoading;
        private readonly Action<ObservableCollection<T>> setItems;

        #endregion

        #region Constructors

        public MergeCommandBase(
            Action<bool> setIsLoading,
            Action<ObservableCollection<T>> setItems,
            Func<ObservableCollection<T>> getItems
            )
        {
            this.setIsLoading = setIsLoading;
            this.setItems = setItems;
            this.getItems = getItems;
        }

        #endregion

        #region Public Properties

        public ObservableCollection<T> Items { get => getItems.Invoke(); set => setItems.Invoke(value); }

        #endregion

        #region Methods

        public override bool CanExecute(T parameter)
        {
            return parameter != null;
        }

        public override void Execute(T source)
        {
            var target = SelectTarget(source);
            if (target == null)
                return;

            // The copy taken before SetChangedInfo and Merge is what the change summary compares
            // against.
            var targetOld = target.CloneProperties();

            target.SetChangedInfo(App.User);

            MappableObject.Merge(target, source);

            var sb = new StringBuilder();
            var vOld = targetOld.GetValues();
            var map = MappableObject.GetMap(typeof(T));
            foreach (var item in target.GetValues())
            {
                if (vOld.ContainsKey(item.Key))
                {
                    // A field whose merged value is null gives null rather than false here, so it
                    // is left out of the summary; changed fields appear by property name, e.g.
                    // Name: 'Old' => 'New'.
                    if (item.Value?.Equals(vOld[item.Key]) == false)
                    {
                        var f = map.Fields.FindItem(f => f.Name == item.Key);
                        sb.AppendLine($"{f.Property.Name}: '{vOld[item.Key]}' => '{item.Value}'");
                    }
                }
            }
            // Cancelling returns before anything is written, although target has already been
            // changed in memory.
            if (MetroMessageBox.Show(sb.ToString(), AppEx.AppFindString("merge"), MetroMessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            setIsLoading.Invoke(true);

            Task.Run(() =>
            {
                try
                {
                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair =>
                    {
                        ctpair.ExecuteNonQuery(target.ToUpdateBuilder());

                        MergeMerkmale(source, target, ctpair);

                        AdditionalMerge(source, target, ctpair);

                        // The source is deleted last, after MergeMerkmale has read its Merkmal
                        // links and AdditionalMerge has run.
                        ctpair.ExecuteNonQuery(source.ToDeleteBuilder());
                    });
                    // When the target is already in the list, setItems receives null; otherwise
                    // only the source is removed from the list.
                    if (Items.Contains(i => i.ID == target.ID))
                    {
                        Items = null;
                    }
                    else
                    {
                        Items.Remove(source);
                    }

                }
                catch (Exception ex)
                {
                    MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"));
                }

                setIsLoading.Invoke(false);
            });
        }

        /// <summary>
        /// Hook that runs in the same transaction after the Merkmal links are merged and before the
        /// source is deleted; the default does nothing.
        /// </summary>
        protected virtual void AdditionalMerge(T source, T target, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
        }

        private void MergeMerkmale(T source, T target, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var merkmale = ctpair.ExecuteMapAll<Merkmal>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Merkmal>(),
                From = JoinBuilder.FromMappableRelation<M, Merkmal>(),
                Where = FieldValueComparer.FromMappableObject<M>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, source.ID),
            });

            foreach (var merkmal in merkmale)
            {

                // Counts the target's links to Merkmale of the same type, taking a null count as
                // 0. If the source holds colour and size and the target holds colour, only the
                // size link is inserted and the target keeps its own colour.
                if (ctpair.ExecuteScalar<long?>(new de.BrileTia.Data.SQL.Builder.SelectBuilder
                {
                    Fields = Count.All,
                    From = de.BrileTia.Data.SQL.Builder.JoinBuilder.FromMappableRelation<M, Merkmal>(),
                    Where = new AndWhere
                    {
                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, merkmal.MerkmalTypeID),
                        FieldValueComparer.FromMappableObject<M>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, target.ID),
                    }
                }).GetValueOrDefault() == 0)
                {
                    // M has no new() constraint in this class, so the instance is created through
                    // Activator.
                    var am = (M)Activator.CreateInstance(typeof(M));
                    am.MerkmalID = merkmal.ID;
                    am.ForeignKey = target.ID;
                    ctpair.ExecuteNonQuery(am.ToInsertIgnoreBuilder());
                }
            }
        }

        /// <summary>
        /// Returning null or default makes Execute stop before anything is changed.
        /// </summary>
        protected abstract T SelectTarget(T source);

        #endregion
    }
}
