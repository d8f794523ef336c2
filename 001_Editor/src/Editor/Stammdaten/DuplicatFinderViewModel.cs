/*
 * Lists article variations whose value in a grouped property occurs more than once, with
 * subclasses choosing the property through GroupByPropertyName. GetSelelectBuilder restricts the
 * base variation select to duplicated values. ClearValueCommand resets one item's value in the
 * database and prunes the list. MergeIntoCommand hands loading state and the item list to a merge
 * command. Both commands read and write the Items and IsLoading shared with the base list view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using de.BrileTia.PIM.Editor.Info;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    abstract class DuplicatFinderViewModel : ListEditViewModel<AuswahlArtikelVariation, long>
    {
        private RelayICommand<AuswahlArtikelVariation> _ClearValueCommand;
        private MergeArtikelVariationCommand<AuswahlArtikelVariation> _MergeIntoCommand;

        /// <summary>
        /// Property name of ArtikelVariation used both for the duplicate grouping in SQL and for
        /// matching items in memory.
        /// </summary>
        internal abstract string GroupByPropertyName { get; }
        public ICommand ClearValueCommand
        {
            get =>
                _ClearValueCommand ??
                    (_ClearValueCommand = new RelayICommand<AuswahlArtikelVariation>(
                    p => p != null,
                    p =>
                    {
                        // Runs on a worker task; list removals are marshalled to the UI thread
                        // through the dispatcher.
                        Task.Run(() =>
                        {
                            IsLoading = true;
                            try
                            {
                                // Collects every loaded item with the same grouped value as p, p
                                // itself included when it is in Items.
                                var val = p.GetValueByProperty(GroupByPropertyName);
                                List<AuswahlArtikelVariation> copyList = new List<AuswahlArtikelVariation>();
                                foreach (var i in this.Items)
                                {
                                    if (i.GetValueByProperty(GroupByPropertyName).Equals(val))
                                    {
                                        copyList.Add(i);
                                    }
                                }
                                // Looks up the mapped property's type and takes the value
                                // GetDefaultValue yields for it, then writes that value into p and
                                // saves p with an update statement.
                                object defVal = p.GetMap().FindFieldByPropertyName(GroupByPropertyName).Property.PropertyType.GetDefaultValue();
                                p.MapByProperty(GroupByPropertyName, defVal);
                                ConnectionHandler.SqlExecuteNonQuery(p.ToUpdateBuilder());
                                // More than two equal values means at least two remain after
                                // clearing p, so the group is still a duplicate and only p goes;
                                // for example, if three items share a GTIN and one is cleared, two
                                // stay listed. With two, the remaining one is no longer
                                // duplicated, so the whole group is removed.
                                if (copyList.Count > 2)
                                {
                                    Application.Current.Dispatcher.Invoke(() => this.Items.Remove(p));
                                }
                                else
                                {
                                    // liste wirde anschließend ungültig sein, alle elementen aus liste entffernen
                                    foreach (var item in copyList)
                                    {
                                        Application.Current.Dispatcher.Invoke(() => this.Items.Remove(item));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are shown with the full exception text, and IsLoading
                                // is reset afterwards in both cases.
                                MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, null, WindowStartupLocation.CenterOwner, true);
                            }
                            IsLoading = false;
                        });
                    }
                    )
                    );
        }

        protected override bool AddLimitToSelectBuilder => false;

        public ICommand MergeIntoCommand
        {
            get =>
                    _MergeIntoCommand ??
                    (_MergeIntoCommand = new MergeArtikelVariationCommand<AuswahlArtikelVariation>(
                        b => IsLoading = b,
                        i => Items = i,
                        () => Items
                        )
                    );
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder sb = AuswahlArtikelVariation.GetBaseSelectCommand();
            // Inner-joins the original From with a subquery that groups ArtikelVariation by the
            // grouped field and keeps only values counted more than once, matching on equal
            // values. For example, values A, A, B give one subquery row, A with avcount 2, so only
            // the two A rows survive the join.
            sb.From = new JoinBuilder()
            {
                Join = Join.Inner,
                Left = new SubqueryField()
                {
                    Alias = "avcountTable",
                    Select = new SelectBuilder()
                    {
                        Fields = new FieldCollection()
                        {
                            Field.FromMappableObject<ArtikelVariation>(GroupByPropertyName, true),
                            new Count("*") { Alias = "avcount" }
                        },
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Group = GroupBy.FromMappableObject<ArtikelVariation>(GroupByPropertyName, true),
                        Having = new FieldValueComparer("avcount", Operator.GreaterThan, 1)
                    }
                },
                Right = sb.From,
                On = new FieldComparer( "avcountTable." + MappableObject.GetFieldByPropertyName<ArtikelVariation>(GroupByPropertyName, false),
                    Operator.Equal,
                    MappableObject.GetFieldByPropertyName<ArtikelVariation>(GroupByPropertyName, true)
                )
            };
            return sb;
        }
        
        /// <summary>
        /// Editing a single row is not supported by the duplicate lists; calling this throws.
        /// </summary>
        protected override bool ModifyItem(AuswahlArtikelVariation copy)
        {
            throw new NotSupportedException();
        }
    }
}
