/*
 * Edits the link rows of type T that attach Merkmal records to an object of type U, matched by
 * ForeignKey and MerkmalID. Loading extends the base select by joining T onto Merkmal and
 * filtering on the object's ID, so each Element carries both the Merkmal and its link row. Before
 * a link is written, adding, inserting and the select command remove existing links of the same
 * Merkmal type, which gives replace-by-type behaviour. Deleting an item uses the same by-type
 * removal. The select command runs its database work in a background task and can also link a
 * matching main group. GetSelectMerkmalItemsList decides which objects are affected and is
 * virtual.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using MySqlConnector;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
 public class ArtikelMerkmalMerkmalListEditViewModel<T, U> : MerkmalListEditViewModelBase<ArtikelMerkmalMerkmalListEditViewModel<T, U>.Element> 
	 where T:HasMerkmalBase, new()
	 where U : IDObject
 {
  private RelayICommand<MERKMALTYPE?> _SelectMerkmalCommand;

  public ArtikelMerkmalMerkmalListEditViewModel(U idobject)
  {
	 this.IDObject = idobject;
   }

  public U IDObject { get; }

  public ICommand SelectMerkmalCommand
  {
    get
    {
			// The command can run only when a Merkmal type is passed; a null parameter disables
			// it.
			return _SelectMerkmalCommand ?? (_SelectMerkmalCommand = new RelayICommand<MERKMALTYPE?>(p => p.HasValue, p =>
			{
			 MerkmalZuweisung zuweisung = App.CurrentSettings.GetMerkmalZuweisung(p.Value);
				// When the settings assign no type ID to the chosen Merkmal type, the command
				// returns without showing a dialog.
				if (!(zuweisung.TypeID.HasValue)) return;

			 var mad = new MerkmalAuswahlDialog(zuweisung.TypeID, this.Items.Select(i => i.ID), null);
				if(!mad.ShowDialog().GetValueOrDefault())
					return;

			 IsLoading = true;
				// The dispatcher is captured on the UI thread before Task.Run, so the background
				// work can show the confirmation box through it and pass it to
				// GetSelectMerkmalItemsList.
				var dispatcher = Dispatcher.CurrentDispatcher;

				Task.Run(() =>
				{
				 Merkmal hauptgruppe = null;

				 if (p.Value == MERKMALTYPE.Artikelgruppen)
					{
						string shortCutIM = mad.SelectedItem.ShortCutIM32;
						// Only the first character of the selected group's shortcut is kept; for
						// "AB12" the pattern becomes "A%". An empty shortcut stays empty, and the
						// pattern "%" then matches every main group.
						if (shortCutIM.Length > 0)
							shortCutIM = shortCutIM[0].ToString();
						SelectBuilder select =
							new SelectBuilder
							{
								Fields = Field.All,
								From = TableName.FromMappableObject<Merkmal>(),
								Where = 
									new AndWhere
									{
										FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.Hauptgruppen).TypeID),
										Like.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32), shortCutIM + "%")
									}
							};

						select = PimStringHelper.AddPimStringSelect<Merkmal>(select, nameof(Merkmal.StringSetID), nameof(Merkmal.NameString));

						hauptgruppe = ConnectionHandler.SqlExecuteMapSingle<Merkmal>(select);

						if (hauptgruppe != null)
						{
							// The question runs on the UI thread through Invoke; any answer other
							// than Yes drops the main group.
							if (dispatcher.Invoke(() => MetroMessageBox.Show(AppEx.AppFindString("shouldTheMainGroupXAlsoBeSet", hauptgruppe), AppEx.AppFindString("mainGroup"), MetroMessageBoxButton.YesNo))
							    != MessageBoxResult.Yes)
								{
								 hauptgruppe = null;
								}
						}
					}

					ConnectionHandler.SqlUseTransaction(ctpair =>
					{
					 IWhereBuilder hauptgruppenWhere = null;

					 if(hauptgruppe != null)
						{
						 // This condition is OR'd with the type match in DeleteOldMerkmale, so
						 // existing main-group links of the objects are removed too before the new
						 // one is inserted.
						 hauptgruppenWhere = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.Hauptgruppen).TypeID);
						}

						var idObjectList = GetSelectMerkmalItemsList(ctpair, dispatcher);

					 // A null list ends the transaction body without deleting or inserting
					 // anything.
					 if (idObjectList == null)
						 return;

						DeleteOldMerkmale(mad.SelectedItem.MerkmalTypeID, idObjectList, hauptgruppenWhere, ctpair);

					 var newMerkmale = new List<T>();
						// Each object gets one link to the selected Merkmal, plus one to the main
						// group if it was confirmed; three objects with a main group give six rows
						// in one insert.
						foreach (var item in idObjectList)
						{
						 var newMerkmal = new T();
						 newMerkmal.ForeignKey = item.ID;
						 newMerkmal.MerkmalID = mad.SelectedItem.ID;

						 newMerkmale.Add(newMerkmal);

						 if (hauptgruppe != null)
						 {
						  var hauptgruppeMerkmal = new T();

						  hauptgruppeMerkmal.ForeignKey = item.ID;
						  hauptgruppeMerkmal.MerkmalID = hauptgruppe.ID;

						  newMerkmale.Add(hauptgruppeMerkmal);
						 }
						}

						ctpair.ExecuteNonQuery(newMerkmale.ToInsertBuilder());
					});

				 this.Items = null;
				});

			}));
		 }
	 }

  public Merkmal FindMerkmalByType(MERKMALTYPE type)
  {
	  long? id = App.CurrentSettings.GetMerkmalZuweisung(type).TypeID;

	  // The type ID comes from the settings; when it is null, the comparison with the long
	  // MerkmalTypeID never matches.
	  return this.Items.FindItem(e => e.MerkmalTypeID == id);
  }

  /// <summary>
  /// Removes every link of the selected item's Merkmal type for all objects from
  /// GetSelectMerkmalItemsList, not only the selected row.
  /// </summary>
  protected override void DeleteItem(Element selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
	{
	 var items = GetSelectMerkmalItemsList(ctpair, null);

	 DeleteOldMerkmale(selectedItem.MerkmalTypeID, items, null, ctpair);
	}

  protected override Element GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
  {
	 var mad = new MerkmalAuswahlDialog(null, this.Items.Select(i => i.ID), ctpair);
	 if (!mad.ShowDialog().GetValueOrDefault()) return null;

	 var newItem = new Element();
	 newItem.UpdateProperties(mad.SelectedItem);
	 newItem.HasMerkmal = new T();
	 newItem.HasMerkmal.MerkmalID = mad.SelectedItem.ID;
	 // The new link points at IDObject only, although InsertItem clears old links of this type for
	 // every object in the list.
	 newItem.HasMerkmal.ForeignKey = IDObject.ID;

	 return newItem;
  }

  protected override bool ModifyItem(Element copy) => new MerkmalErstellenBearbeiten(copy).ShowDialog().GetValueOrDefault();

  protected virtual IEnumerable<U> GetSelectMerkmalItemsList(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, Dispatcher dispatcher)
	{
	 // By default only the edited object is affected; overrides can return more objects.
	 return IDObject.ToOneElementArray();
	}

  protected override SelectBuilder GetSelelectBuilder()
  {
	 var baseSelect = base.GetSelelectBuilder();

	 // Adding all columns of T lets Element.Map fill HasMerkmal from the same result row.
	 baseSelect.Fields = new FieldCollection
	 {
	  baseSelect.Fields,
	  TableName.FromMappableObject<T>()
	 };

	 // The inner join keeps only Merkmal rows that have a link row, and the WHERE below limits
	 // them to links of IDObject.
	 baseSelect.From = new JoinBuilder()
	 {
	  Left = TableName.FromMappableObject<T>(),
	  Join = Join.Inner,
	  Right = baseSelect.From,
	  On = FieldComparer.FromMappableObject<T, Merkmal>(nameof(HasMerkmalBase.MerkmalID), Operator.Equals, nameof(Merkmal.ID))
	 };

	 baseSelect.Where =
	  new AndWhere
	  {
	   baseSelect.Where,
	   FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, IDObject.ID)
	  };

	 return baseSelect;
  }

  protected override void InsertItem(Element newItem,
	 ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
	{
	 var items = GetSelectMerkmalItemsList(ctpair, null);

	 // Old links of the same type are deleted first, so the insert replaces the existing value of
	 // that type.
	 DeleteOldMerkmale(newItem.MerkmalTypeID, items, null, ctpair);

	 ctpair.ExecuteNonQuery(newItem.HasMerkmal.ToInsertBuilder());
	}

  /// <summary>
  /// Works in two steps: it selects the links of the given objects that match the type or the
  /// additional condition, then deletes them by their exact ForeignKey and MerkmalID pairs.
  /// </summary>
  private void DeleteOldMerkmale(long mekrmalTypeID, IEnumerable<U> idObjectList, IWhereBuilder additonalWhere,
	 ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
	{
	 var innerSelect = new SelectBuilder()
	 {
	  Fields = TableName.FromMappableObject<T>(),
	  From = JoinBuilder.FromMappableRelation<T, Merkmal>()
	 };

	 innerSelect.Where = new AndWhere
	 {
	  InBuilder<long>.CreateFromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey),
		 idObjectList.Select(i => i.ID), true),
	  new OrWhere
	  {
	   additonalWhere,
	   FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, mekrmalTypeID)
	  }
	 };

	 var existingItems = ctpair.ExecuteMapAll<List<T>, T>(innerSelect);

	 var orWhere = new OrWhere();
	 foreach (var item in existingItems)
	 {
	  orWhere.Add(new AndWhere
	  {
	   FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.ForeignKey), Operator.Equals, item.ForeignKey),
	   FieldValueComparer.FromMappableObject<T>(nameof(HasMerkmalBase.MerkmalID), Operator.Equals, item.MerkmalID)
	  });
	 }

	 // When no link matched, no DELETE is sent.
	 if (orWhere.Count == 0)
		 return;

	 ctpair.ExecuteNonQuery(new DeleteBuilder
	 {
	  TableName = TableName.FromMappableObject<T>(),
	  Where = orWhere
	 });
	}

 public class Element : EditorMerkmal
 {
	 private T _HasMerkmal;
	 public T HasMerkmal
	 {
		// The link object is created on first access, so Map and the callers can always write into
		// it.
		get { return _HasMerkmal ?? (_HasMerkmal = new T()); }
		set { this._HasMerkmal = value; }
	 }
  
	 private MERKMALTYPE? _InfomanMerkmal;

	 public MERKMALTYPE? InfomanMerkmal
	 {
	  get { return this._InfomanMerkmal; }
	  private set { this._InfomanMerkmal = value; this.RaisePropertyChanged(nameof(InfomanMerkmal));  }
	 }

	 public override long MerkmalTypeID
	 {
		get
		{
			 return base.MerkmalTypeID;
		}
		set
		{
		 base.MerkmalTypeID = value;
		 // Setting the type ID also looks up its Merkmal type in the settings and raises a change
		 // notification for InfomanMerkmal.
		 this.InfomanMerkmal = App.CurrentSettings.GetMerkmalZuweisung(value);
		}
	 }

	 public override void Map(ColumnValueSource source, MapConversionFlags flags)
	 {
		 base.Map(source, flags);

		 // The row also holds the columns of T, which GetSelelectBuilder adds, so the link fields
		 // are mapped from it.
		 this.HasMerkmal.Map(source);
	 }
 }
 }
}
