/*
 * Configures a selectable list of Lieferant records whose view model is built from the given
 * blacklist IDs, with its columns, a filter element and one extra toolbar button. The button runs
 * MergeCommand, which asks for a target Lieferant in a dialog. Inside a single SqlUseTransaction
 * call it moves the selected record's Document, Artikel, GLN, Lieferantenserien and
 * LieferantenLogoPic references to the target, deletes its UserLieferantenEinschraenkung rows and
 * then deletes the record itself. After a successful run the view model's Items are set to null,
 * and any exception is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.AppHandling;
using de.BrileTia.UI.Converter;
using MahApps.Metro.IconPacks;
using PimHandlerBase = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
	class LieferantListAuswahlInfo : ListBearbeitenInfos
	{
		/// <summary>
		/// The blacklist IDs go straight to the view model, which decides what they exclude.
		/// </summary>
		public LieferantListAuswahlInfo(IEnumerable<long> blacklistIDs) : base(new LieferantListViewModel(blacklistIDs))
		{
		}

		public override IEnumerable<Button> AdditionnalControls
		{
			get
			{
				var btn = new Button
				{
					Content = new PackIconFontAwesome
					{
						Kind = PackIconFontAwesomeKind.ObjectGroup,
						Width = 8,
						Height = 8
					},
				};
				// SetResourceReference binds the tooltip to the "merge" resource dynamically, so
				// it follows the resource if that changes at runtime.
				btn.SetResourceReference(Button.ToolTipProperty, "merge");
				btn.Command = MergeCommand;
				return btn.ToOneElementArray();
			}
		}

		/// <summary>
		/// Built lazily on first access and cached, so every caller shares one command instance.
		/// </summary>
		private RelayICommand _MergeCommand;
		public ICommand MergeCommand
		{
			get
			{
				// The command can run only while a row is selected.
				return _MergeCommand ?? (_MergeCommand = new RelayICommand
					(
						(p) => VModelAsLieferantListViewModel.SelectedItem != null,
						(p) => 
						{
							// The source record is captured up front; every step below reads its
							// ID from this local.
							Lieferant item = VModelAsLieferantListViewModel.SelectedItem;
							MetroMessageBox.Show(AppEx.AppFindString("selectTarget"), AppEx.AppFindString("target"));
							LieferantAuswahlDialog lad = new LieferantAuswahlDialog(item.ID.ToOneElementArray());
							// A cancelled dialog or a null result gives false here, so the command
							// returns before any database change.
							if (!lad.ShowDialog().GetValueOrDefault())
								return;

							try
							{
								// Every statement below runs on the same ctpair inside one
								// SqlUseTransaction call, and an exception from any of them ends
								// up in the catch block.
								PimHandlerBase.SqlUseTransaction
								((ctpair) => 
								 {
									 // Document rows are repointed with a bulk UPDATE, e.g. source
									 // ID 5 and target ID 9 turn every Lieferant = 5 into 9.
									 ctpair.ExecuteNonQuery(( new UpdateBuilder
									 {
										 SetList = KeyValuePair.FromMappableObject<Document>("Lieferant", lad.SelectedItem.ID, true),
										 TableName = TableName.FromMappableObject<Document>(),
										 Where = FieldValueComparer.FromMappableObject<Document>("Lieferant", Operator.Equal, item.ID, true)
									 }));
									 ctpair.ExecuteNonQuery(( new UpdateBuilder
									 {
										 SetList = KeyValuePair.FromMappableObject<Artikel>("LieferantID", lad.SelectedItem.ID, true),
										 TableName = TableName.FromMappableObject<Artikel>(),
										 Where = FieldValueComparer.FromMappableObject<Artikel>("LieferantID", Operator.Equal, item.ID, true)
									 }));

									// GLN rows are read back and rewritten instead of updated in
									// place: the map callback sets LieferantID to the target, and
									// returning true keeps each row, before a replace-insert
									// writes them back.
									var selectgln = new SelectBuilder
									{
										Fields = Field.All,
										From = TableName.FromMappableObject<GLN>(),
										Where = FieldValueComparer.FromMappableObject<GLN>("LieferantID", Operator.Equal, item.ID, true)
									};
									var glns = ctpair.ExecuteMap<List<GLN>, GLN>
									(
										selectgln,
										(g) =>
										{
											g.LieferantID = lad.SelectedItem.ID;
											return true;
										}
									);
									// The count check keeps an empty list from being turned into a
									// replace-insert statement.
									if (glns.Count > 0)
										ctpair.ExecuteNonQuery(glns.ToReplaceInsertBuilder());

									// Lieferantenserien go through the same read, rewrite and
									// replace-insert steps as GLN.
									var selectser = new SelectBuilder
									{
										Fields = Field.All,
										From = TableName.FromMappableObject<Lieferantenserien>(),
										Where = FieldValueComparer.FromMappableObject<Lieferantenserien>("LieferantID", Operator.Equal, item.ID, true)
									};
									var sers = ctpair.ExecuteMap<List<Lieferantenserien>, Lieferantenserien>
									(
										selectser,
										(s) =>
										{
											s.LieferantID = lad.SelectedItem.ID;
											return true;
										}
									);
									if (sers.Count > 0)
										ctpair.ExecuteNonQuery(sers.ToReplaceInsertBuilder());

									// Restriction rows for the source are deleted, not moved, so
									// the target keeps only its own.
									ctpair.ExecuteNonQuery(( new DeleteBuilder
									{
										TableName = TableName.FromMappableObject<UserLieferantenEinschraenkung>(),
										Where = FieldValueComparer.FromMappableObject<UserLieferantenEinschraenkung>("IDLieferant", Operator.Equal, item.ID, true)
									}));
									// Logo rows link through ForeignKey rather than LieferantID.
									ctpair.ExecuteNonQuery((new UpdateBuilder
									{
										SetList = KeyValuePair.FromMappableObject<LieferantenLogoPic>("ForeignKey", lad.SelectedItem.ID, true),
										TableName = TableName.FromMappableObject<LieferantenLogoPic>(),
										Where = FieldValueComparer.FromMappableObject<LieferantenLogoPic>("ForeignKey", Operator.Equal, item.ID, true)
									}));

									// The source row is deleted last, after all the references
									// above point to the target.
									ctpair.ExecuteNonQuery(item.ToDeleteBuilder());
								});
								item = lad.SelectedItem;
								// Reached only when the transaction call did not throw.
								VModelAsLieferantListViewModel.Items = null;
							}
							catch (Exception e)
							{
								// ToDetailedString puts the exception's details into the error
								// dialog.
								MetroMessageBox.Show(e.ToDetailedString(), AppEx.AppFindString("error"));
							}
						}
					));
			}
		}

		public override string SelectedValuePath => "ID";
		/// <summary>
		/// The cast holds because the constructor always passes a LieferantListViewModel to the
		/// base.
		/// </summary>
		public LieferantListViewModel VModelAsLieferantListViewModel => (LieferantListViewModel)ViewModel;
		
		/// <summary>
		/// Boolean columns show localized yes/no text through BoolToStringConverter, and the date
		/// columns use the "g" format, a short date plus short time.
		/// </summary>
		public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
		{
			return new AuswahlBaseColumnInfo[]
			{
				new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), "ID"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("published"), new Binding("Freigegeben") { Converter = new BoolToStringConverter { FalseString = AppEx.AppFindString("no"), TrueString = AppEx.AppFindString("yes") } }),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("activelyMaintained"), new Binding("AktivGepflegt") { Converter = new BoolToStringConverter { FalseString = AppEx.AppFindString("no"), TrueString = AppEx.AppFindString("yes") } }),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("designation"), "Description"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("im32Short"), "ShortCutIM32"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("im64Short"), "ShortCutIM64"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("gtinCount"), "CountGTIN"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("glnCount"), "CountGLN"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("seriesCount"), "CountSerien"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("artCount"), "CountArtikel"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("artVarCount"), "CountArtikelVariationen"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("changedAt"), new Binding("ChangedAt") { StringFormat = "{0:g}" }),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("changedProductAt"), new Binding("LastProductUpdate") { StringFormat = "{0:g}" }),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("contactCount"), "CountKontakte"),
				new AuswahlBaseColumnInfo(AppEx.AppFindString("contactCountGPSR"), "CountGPSRKontakte"),
			};
		}

		protected override System.Windows.UIElement GetNewFilterElement()
		{
			return new Filter.LieferantListAuswahlInfoFilter();
		}
	}
}
