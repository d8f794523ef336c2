/*
 * A WPF list view model that groups article variations by their supplier color text and shows each
 * distinct color with its usage count, optionally limited to one supplier and a search text.
 * Commands work on these groups: rename or merge colors, delete every variation of a color,
 * find-and-replace over colors, and assign a color characteristic to the matching variations.
 * GetSelelectBuilder builds the grouped list query. GetVariations turns groups back into variation
 * rows under the same supplier filter, so edits hit the rows the list counted. Renaming can also
 * rewrite the color suffix of SKU and SKU2.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.DependencyInjection;
using de.BrileTia.Core.Extension;
using de.BrileTia.Core.Mapper.Attributes;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
	/// <summary>
	/// Each list entry is one distinct Lieferantfarbe value; Items is set to null after data or
	/// filter changes.
	/// </summary>
	class LieferantenfarbenBulkEditorViewModel : ListViewModel<LieferanenfarbenBulkGruppe, string>
	{
		RelayICommand _ClearSupplierCommand;

		public ICommand ClearSupplierCommand
		{
			get
			{
				if (_ClearSupplierCommand == null)
					_ClearSupplierCommand = new RelayICommand((p) => { return SupplierFilter != null; }, p => { SupplierFilter = null; });
				return _ClearSupplierCommand;
			}
		}

		RelayICommand<LieferanenfarbenBulkGruppe> _DeleteCommand;

		public ICommand DeleteCommand
		{
			get
			{
				if (_DeleteCommand == null)
					_DeleteCommand = new RelayICommand<LieferanenfarbenBulkGruppe>(p => p != null, p =>
					{
						List<ArtikelVariationBase> variations = null;
						// The lookup runs inside a progress dialog and hands its result out
						// through the captured variations local.
						ProgressDialog.Show(delegate
						{
							variations = GetVariations(new List<LieferanenfarbenBulkGruppe>() { p });
						});

						// A color with no matching variations under the current filter ends the
						// command without asking anything.
						if (variations.IsEmpty()) return;

						// The ID/GTIN/SKU table is embedded in the confirmation text so the user
						// sees exactly which rows will go.
						var varstrs = GetVarListTableString(variations);
						var result = MetroMessageBox.Show(AppEx.AppFindString("deleteXVariationsWithColorYQuestionZVarList", variations.Count, p.Farbe, varstrs), AppEx.AppFindString("delete"), MetroMessageBoxButton.YesNo);
						if (result != MessageBoxResult.Yes) return;

						ProgressDialog.Show(delegate
						{
							// One DELETE with an IN list of every collected ID, so the whole color
							// group is removed in a single statement.
							ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
							.SqlExecuteNonQuery(new DeleteBuilder()
							{
								TableName = TableName.FromMappableObject<ArtikelVariation>(),
								Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariation>("ID", variations.Select(i => i.ID))
							});
						});
						Items = null;
					});
				return _DeleteCommand;
			}
		}

		private RelayICommand<LieferanenfarbenBulkGruppe> _EditCommand;

		public ICommand EditCommand
		{
			get
			{
				if (_EditCommand == null)
					_EditCommand = new RelayICommand<LieferanenfarbenBulkGruppe>(p => p != null, p =>
					{
						// Editing a single group is a rename: the same path as merging, with a
						// one-element list.
						ChooseNameAndChangeItems(new List<LieferanenfarbenBulkGruppe>() { p });
					});
				return _EditCommand;
			}
		}

		private RelayICommand _MergeCommand;

		public ICommand MergeCommand
		{
			get
			{
				if (_MergeCommand == null)
					_MergeCommand = new RelayICommand(p =>
					{
						// Merging renames every checked group to one name; the first checked group
						// stays in the list and the others are removed from it.
						var checkedItems = GetSelectedItems();
						ChooseNameAndChangeItems(checkedItems);
					});
				return _MergeCommand;
			}
		}

		private ReplaceLieferantenFarbeCommand _ReplaceCommand;

		public ICommand ReplaceCommand
		{
			get
			{
				if (_ReplaceCommand == null)
					_ReplaceCommand = new ReplaceLieferantenFarbeCommand(() => SelectedItem, () => Items, b => IsLoading = b, this);
				return _ReplaceCommand;
			}
		}

		RelayICommand _SelectSupplierCommand;

		public ICommand SelectSupplierCommand
		{
			get
			{
				if (_SelectSupplierCommand == null)
					_SelectSupplierCommand = new RelayICommand(p =>
					{
						var dlg = new LieferantAuswahlDialog();
						// The filter changes only when the dialog is confirmed; cancelling keeps
						// the previous supplier.
						if (dlg.ShowDialog() == true)
						{
							SupplierFilter = dlg.SelectedItem;
						}
					});
				return _SelectSupplierCommand;
			}
		}

		ProgressRelayCommand<LieferanenfarbenBulkGruppe> _SetColorMerkmalCommand;

		public ICommand SetColorMerkmalCommand
		{
			get
			{
				if (_SetColorMerkmalCommand == null)
				{
					_SetColorMerkmalCommand = new ProgressRelayCommand<LieferanenfarbenBulkGruppe>(

						p => p.LieferantID != null,
						(p, pd, d) =>
					{
						// Without a configured characteristic type for supplier colors the command
						// does nothing.
						var typeID = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.LIEFERANTFARBE).TypeID;
						if (typeID == null) return;
						// The selection dialog is shown through d.Invoke; a cancelled dialog
						// yields null and ends the command.
						var merkmal = d.Invoke(() =>
						{
							var dlg = new MerkmalAuswahlDialog(typeID, null);
							if (dlg.ShowDialog() != true) return null;
							return dlg.SelectedItem;
						});
						if (merkmal == null) return;
						var items = GetSelectedItems();
						// Checked groups take priority; with none checked, only the clicked group
						// is processed.
						if (items.Count == 0) items.Add(p);
						foreach (var item in items)
						{
							// Collects the IDs of all variations of this supplier whose color
							// equals the group's color exactly.
							SelectBuilder fromSB = new SelectBuilder()
							{
								Fields = Field.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.ID), true),
								From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariationBase>(Join.Join),
								Where = new AndWhere()
											{
												FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.equal, item.LieferantID, true),
												FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.equal, item.Farbe, true)
											}
							};
							var toProcess = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<ArtikelVariationBase>, ArtikelVariationBase>(fromSB);
							// The progress bar restarts for each group, counting that group's
							// variations.
							pd.Max = toProcess.Count;
							pd.Value = 0;
							foreach (var variation in toProcess)
							{
								pd.Increment();


								// Finds this variation's existing characteristic assignments of
								// the configured type.
								SelectBuilder vmgsb = new SelectBuilder()
								{
									Fields = TableName.FromMappableObject<VariationsMerkmal>(),
									From = JoinBuilder.FromMappableRelation<VariationsMerkmal, MerkmalBase>(Join.Join),
									Where = new AndWhere()
												{
													FieldValueComparer.FromMappableObject<VariationsMerkmal>(nameof(VariationsMerkmal.ForeignKey), Operator.equal, variation.ID, true),
													FieldValueComparer.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.MerkmalTypeID), Operator.equal, typeID, true)
												}
								};
								// Old assignments of that type are deleted before inserting, so
								// afterwards the variation holds just the chosen characteristic of
								// this type.
								foreach (var oldMerkmal in ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<VariationsMerkmal>, VariationsMerkmal>(vmgsb))
								{
									ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(oldMerkmal.ToDeleteBuilder());
								}
								var vmerkmal = new VariationsMerkmal();
								vmerkmal.ForeignKey = variation.ID;
								vmerkmal.MerkmalID = merkmal.ID;
								ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
									.SqlExecuteNonQuery(vmerkmal.ToInsertBuilder());
							}
							// The cached assignment statistics of the group are cleared once its
							// variations are done.
							d.Invoke(() =>
							{
								item.DifferentAssignments.Clear();
								item.NumberOfAssignedMerkmalen.Clear();
							});
						}
					});
				}
				return _SetColorMerkmalCommand;
			}
		}

		protected override bool AddLimitToSelectBuilder
		{
			get
			{
				return false;
			}
		}


		private Lieferant _SupplierFilter;

		public Lieferant SupplierFilter
		{
			get { return _SupplierFilter; }
			set
			{
				// Every assignment, even of the same supplier, raises the change and clears Items.
				_SupplierFilter = value;
				RaisePropertyChanged(nameof(SupplierFilter));
				Items = null;
			}
		}




		protected override IWhereBuilder GetAdditionalWhere()
		{
			return null;
		}

		/// <summary>
		/// Builds a grouped query: one row per color with COUNT as UsedCount; e.g. three variations
		/// "rot" and two "blau" give rot/3 and blau/2.
		/// </summary>
		protected override SelectBuilder GetSelelectBuilder()
		{
			var where = new AndWhere();
			var fields = new FieldCollection
			{
				Field.FromMappableObject<ArtikelVariation, LieferanenfarbenBulkGruppe>(nameof(ArtikelVariation.Lieferantfarbe), nameof(LieferanenfarbenBulkGruppe.Farbe)),
				AliasExtension.Alias<Count, LieferanenfarbenBulkGruppe>(Count.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe)), "UsedCount")
			};
			var sb = new SelectBuilder
			{
				Fields = fields,
				From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(Join.Join),
				Group = GroupBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), true),
				Where = where,
			};

			if (this.SupplierFilter != null)
			{
				// With a filter all rows of a group share one supplier, so LieferantID can be
				// selected next to the grouped color.
				fields.Add(Field.FromMappableObject<Artikel, LieferanenfarbenBulkGruppe>(nameof(Artikel.LieferantID), nameof(LieferanenfarbenBulkGruppe.LieferantID)));
				where.Add(FieldValueComparer.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.LieferantID), Operator.equal, this.SupplierFilter.ID, true));
			}
			// The search text narrows the colors through a like condition on Lieferantfarbe.
			if (!string.IsNullOrEmpty(this.SearchText))
			{
				where.Add(LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), this.SearchText, true));
			}
			return sb;
		}



		protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb)
		{
			// Wrapping the grouped query as subquery "tab" makes the count the number of color
			// groups, not of variations.
			return new SelectBuilder
			{
				Fields = Count.All,
				From = new SubqueryField
				{
					Select = sb,
					Alias = "tab"
				}
			};
		}

		void ChooseNameAndChangeItems(List<LieferanenfarbenBulkGruppe> items)
		{
			if (items == null || items.Count == 0) return;
			// The first group's color is proposed as the new name.
			var newColor = items[0].Farbe;

			newColor = TextEingabeDialog.Show(AppEx.AppFindString("supplierColor"), false, newColor, allowEmtpyString: false);
			// Blank input cancels the whole operation.
			if (string.IsNullOrWhiteSpace(newColor)) return;
			// A single group renamed to its own name is a no-op; a merge still runs so the other
			// groups fold into the first.
			if (items.Count == 1 && newColor == items[0].Farbe) return;
			IsLoading = true;
			// The dispatcher is captured on the calling thread so list and IsLoading changes from
			// the task can be marshalled back.
			var currDispatcher = Dispatcher.CurrentDispatcher;
			Task.Run(() =>
			{
				try
				{
					try
					{
						var variations = GetVariations(items);
						// All variations of all given colors get the new color in one UPDATE,
						// before the SKU question is asked.
						ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(new UpdateBuilder
						{
							SetList = KeyValuePair.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.Lieferantfarbe), newColor, true),
							TableName = TableName.FromMappableObject<ArtikelVariationBase>(),
							Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.ID), variations.Select(i => i.ID))
						});

						var sresult = MetroMessageBox.Show(AppEx.AppFindString("supplierColorsChangeSKUQuestion"), AppEx.AppFindString("sku"), MetroMessageBoxButton.YesNo);
						if (sresult == MessageBoxResult.Yes)
						{
							ReplaceSKUs(variations, newColor);
						}
						// Only groups after the first are removed; the first is kept and renamed
						// below.
						if (items.Count > 1)
						{
							currDispatcher.Invoke(() =>
							{
								for (int i = 1; i < items.Count; i++)
								{
									Items.Remove(items[i]);
								}
							});
						}
						items[0].Farbe = newColor;
						items[0].IsSelected = false;
					}
					finally
					{
						// IsLoading is reset in finally, so it clears even when the update or SKU
						// rewrite throws.
						currDispatcher.Invoke(() => IsLoading = false);
					}
				}
				catch(Exception ex)
				{
					// Any failure is reported as a detailed error message instead of escaping the
					// task.
					MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
				}
			});
		}

		private List<LieferanenfarbenBulkGruppe> GetSelectedItems()
		{
			var checkedItems = new List<LieferanenfarbenBulkGruppe>();
			// Collects the groups whose IsSelected flag is set, in list order.
			foreach (var item in Items)
				if (item.IsSelected)
					checkedItems.Add(item);
			return checkedItems;
		}

		private List<ArtikelVariationBase> GetVariations(List<LieferanenfarbenBulkGruppe> colors, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair = null)
		{
			var where = new AndWhere();
			where.Add(InBuilder<string>.CreateFromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), colors.Select(i => i.Farbe)));
			if (this.SupplierFilter != null)
			{
				where.Add(FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.equal, this.SupplierFilter.ID, true));
			}
			var sb = new SelectBuilder
			{
				Fields = TableName.FromMappableObject<ArtikelVariationBase>(),
				From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariationBase>(Join.Join),
				Where = where,
			};
			// With ctpair the query runs inside the caller's transaction; otherwise it runs on its
			// own.
			if (ctpair != null)
				return ctpair.ExecuteMapAll<List<ArtikelVariationBase>, ArtikelVariationBase>(sb);
			return ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<ArtikelVariationBase>, ArtikelVariationBase>(sb);
		}

		private string GetVarListTableString(IEnumerable<ArtikelVariationBase> variations)
		{
			StringBuilder sb;
			// Reserves about 200 characters per row when the count is known without enumerating.
			if (variations.TryGetCountWithoutEnumerating(out int? count) && count.HasValue)
				sb = new StringBuilder(count.Value * 200);
			else sb = new StringBuilder();

			// Fixed-width columns (10, 13, 50, 50); each data row begins with a line break, so
			// there is no trailing newline.
			sb.Append(string.Format("{0,10} | {1,13} | {2,50} | {3,50}", "ID", "GTIN", "SKU1", "SKU2"));
			foreach (var item in variations)
			{
				sb.AppendLine();
				sb.Append(string.Format("{0,10} | {1,13} | {2,50} | {3,50}", item.ID.ToString(), item.GTIN, item.SKU, item.SKU2));
			}

			return sb.ToString();
		}

		string ReplaceColorInSku(string sku, string newColor) 
		{
			// A null SKU stays null; a SKU without '_' is returned unchanged.
			if (sku == null) return null;
			var index = sku.IndexOf('_');
			if (0 > index) return sku;
			// Everything after the first underscore is dropped: "A100_rot_x" keeps "A100_".
			sku = sku.Substring(0, index + 1);

			index = newColor.IndexOf(' ');
			// Only the new color's first word is appended: "A100_rot" with "dunkel blau" becomes
			// "A100_dunkel".
			if (0 > index) return sku + newColor;
			newColor = newColor.Substring(0, index);
			return sku + newColor;
		}

		void ReplaceSKUs(List<ArtikelVariationBase> vars, string newColor, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair = null) 
		{
			// The variation objects are changed in memory as well, then each one gets its own
			// UPDATE of SKU and SKU2 by ID.
			foreach(var v in vars)
			{
				v.SKU = ReplaceColorInSku(v.SKU, newColor);
				v.SKU2 = ReplaceColorInSku(v.SKU2, newColor);
				var ub =  new UpdateBuilder
				{
					SetList = new KeyValuePairCollection
					{
						KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(v.SKU), v.SKU, true),
						KeyValuePair.FromMappableObject<ArtikelVariation>(nameof(v.SKU2), v.SKU2, true),
					},
					TableName = TableName.FromMappableObject<ArtikelVariation>(),
					Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(v.ID), Operator.equal, v.ID, true),
				};
				if (ctpair != null)
					ctpair.ExecuteNonQuery(ub);
				else ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(ub);
			}
		}

		/// <summary>
		/// Hooks the supplier-color rename into the shared replace workflow, calling back into the
		/// view model for lookup and SKU rewriting.
		/// </summary>
		private class ReplaceLieferantenFarbeCommand : FeldAuffüllenReplaceBase<LieferanenfarbenBulkGruppe>
		{
			private readonly LieferantenfarbenBulkEditorViewModel vModel;

			public ReplaceLieferantenFarbeCommand(Func<LieferanenfarbenBulkGruppe> getSelectedItem, Func<IEnumerable<LieferanenfarbenBulkGruppe>> getItemsList, Action<bool> setIsRunning, LieferantenfarbenBulkEditorViewModel vModel) : base(getSelectedItem, getItemsList, setIsRunning)
			{
				this.vModel = vModel;
			}

			public bool ReplaceSKUsQuestionResult { get; private set; }

			protected override bool GetAdditionalSettings()
			{
				// The SKU question is asked once per run and stored; returning true lets the
				// replace go on whatever the answer.
				ReplaceSKUsQuestionResult = MetroMessageBox.Show(AppEx.AppFindString("supplierColorsChangeSKUQuestion"), AppEx.AppFindString("sku"), MetroMessageBoxButton.YesNo) == MessageBoxResult.Yes;
				return true;
			}

			protected override void ReplaceInDB(string fieldName, string newColor, LieferanenfarbenBulkGruppe item, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
			{
				// Variations are read through the same ctpair so lookup, color update and SKU
				// update share one transaction.
				var items = vModel.GetVariations(new List<LieferanenfarbenBulkGruppe>() { item }, ctpair);
				var ub = new UpdateBuilder
				{
					SetList = KeyValuePair.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.Lieferantfarbe), newColor, true),
					TableName = TableName.FromMappableObject<ArtikelVariation>(),
					Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), items.Select(i => i.ID))
				};
				ctpair.ExecuteNonQuery(ub);
				if (ReplaceSKUsQuestionResult)
				{
					vModel.ReplaceSKUs(items, newColor, ctpair);
				}
			}
		}
	}
}
