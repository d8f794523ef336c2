/*
 * Shows and edits the pictures that belong to one parent record, backed by a MySQL table and a
 * picture server. Container wraps each picture row and passes mapping and property changes through
 * to the underlying TPic object. When no image stream is cached, Container downloads the image in
 * the background using the URL that the subclass builds. The view model's commands import,
 * replace, download and sort pictures in database transactions, usually on worker threads, and
 * then marshal results back to the UI dispatcher. Reordering the list by removing and re-adding an
 * item renumbers every picture and writes the new order to the database.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.Controls;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
	public abstract partial class DBPictureEditListViewModel<TPic, TElement> : ListEditViewModel<DBPictureEditListViewModel<TPic, TElement>.Container, long> 
        where TPic : PictureBase
        where TElement : IDObject
	{
		/// <summary>
		/// One list row that wraps a single TPic, so that all row values are read from and written
		/// to that picture.
		/// </summary>
		[DebuggerDisplay("ID: {ID}; Name: {Picture.Name}; Index: {Picture.Index}")]
		public class Container : MappableNotifyBase, ISelectableIDObject
		{
			public long ID
			{
				get { return Picture.ID; }
				set { Picture.ID = value; }
			}

            /// <summary>
            /// A stream already stored on the picture is decoded at once. Otherwise a download
            /// starts and the getter returns null for now. A successful download stores the bytes
            /// as the picture's stream and raises Image, so the next read decodes it. After a
            /// failed or empty download, lastLoadStatus is false and no more attempts are made.
            /// </summary>
            public BitmapImage Image
            {
                get
                {
                    if (_Image == null && Picture.IsIDValid)
                    {
                        if (!lastLoadStatus.HasValue || lastLoadStatus == true)
                        {
	                        if (Picture.DataSteam != null)
	                        {
		                        _Image = new BitmapImage();
		                        _Image.BeginInit();
		                        _Image.CacheOption = BitmapCacheOption.None;
		                        _Image.StreamSource = Picture.DataSteam;
		                        _Image.EndInit();
	                        }
	                        else
	                        {
								IsLoading = true;
								Task.Run(() =>
								{
									try
									{
										// The URL comes from the static instance, meaning the view
										// model constructed most recently, and not from a
										// reference held by the container.
										byte[] data = WebRequestHandler.SendRequest(App.User, (client) => client.DownloadData(instance.InternalGetURL(this)));
										lastLoadStatus = data != null && data.Length > 0;
										if (lastLoadStatus.Value)
											Picture.DataSteam = new MemoryStream(data);
									}
									catch (Exception)
									{
										lastLoadStatus = false;
									}
									IsLoading = false;
									RaisePropertyChanged(nameof(Image));
								});
	                        }
                        }
                    }
                    return _Image;
                }
            }
			/// <summary>
			/// The row ID is converted for display by Images.SQLIDToID. Picture_PropertyChanged
			/// refreshes this value when the picture's ID changes.
			/// </summary>
			public string ImageIDString { get { return Images.SQLIDToID(Picture.ID); } }

            /// <summary>
            /// This is true only if the picture implements IEnableable. For other picture types,
            /// the setter stores nothing and raises the change so that a bound control falls back
            /// to false.
            /// </summary>
            public bool IsEnabled
			{
				get
				{
					return (Picture as IEnableable)?.IsEnabled == true;
				}
				set
				{
					if (Picture is IEnableable ietb)
                        ietb.IsEnabled = value;
					else
						RaisePropertyChanged(nameof(IsEnabled));
				}
			}

			public bool IsLoading
            {
                get
                {
                    return _IsLoading;
                }
                set
                {
                    _IsLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }

			public bool IsSelected
            {
                get
                {
                    return _IsSelected;
                }
                set
                {
                    _IsSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }

			public bool IstHauptbild
			{
				get { return Picture.IstHauptbild; }
				set { Picture.IstHauptbild = value; }
			}
			public string Name
			{
				get { return Picture.Name; }
				set { Picture.Name = value; }
			}

			/// <summary>
			/// A picture is created on first access so that a new, empty Container can be mapped or
			/// filled at once. The change handler is attached the moment the picture exists.
			/// </summary>
			public TPic Picture
			{
                get
                {
                    if (_Picture == null)
                    {
						_Picture = TypeExtension.CreateInstance<TPic>(typeof(TPic));
                        _Picture.PropertyChanged += Picture_PropertyChanged;
                    }
	                return _Picture;
                }
                set
                {
					if (_Picture != null)
						_Picture.PropertyChanged -= Picture_PropertyChanged;
					_Picture = value;
	                if (_Picture != null)
	                {
		                // Detaching before attaching keeps a single subscription when the same
		                // picture object is assigned again.
		                _Picture.PropertyChanged -= Picture_PropertyChanged;
		                _Picture.PropertyChanged += Picture_PropertyChanged;
	                }
					RaisePropertyChanged(nameof(Picture));
                }
			}

			public string URI
			{
				get
				{
					return instance.InternalGetURL(this);
				}
			}

		    private BitmapImage _Image;
			private bool _IsLoading;
			private bool _IsSelected;
			private TPic _Picture;

            /// <summary>
            /// This is null before any download, true after a non-empty result and false after an
            /// empty or failed one.
            /// </summary>
            private bool? lastLoadStatus = null;

			/// <summary>
			/// Mapping goes straight to the picture, so ExecuteMap and the insert and update
			/// builders work on the picture's own columns.
			/// </summary>
			public override Dictionary<string, object> GetValues(MapConversionFlags flags, bool includePrimaryKeys = false)
			{
				return Picture.GetValues(flags, includePrimaryKeys);
			}

			public override void Map(ColumnValueSource source, MapConversionFlags flags)
			{
				Picture.Map(source, flags);
			}

			/// <summary>
			/// Picture events are forwarded under the Container property of the same name. An ID
			/// change refreshes only ImageIDString.
			/// </summary>
			private void Picture_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(ID))
                    RaisePropertyChanged(nameof(ImageIDString));
				else if(e.PropertyName == nameof(IstHauptbild))
					RaisePropertyChanged(nameof(IstHauptbild));
				else if (e.PropertyName == nameof(Name))
					RaisePropertyChanged(nameof(Name));
				else if (e.PropertyName == nameof(IsEnabled))
					RaisePropertyChanged(nameof(IsEnabled));
			}
		}

		/// <summary>
		/// This is overwritten by each constructor call. Every Container resolves its URL through
		/// it.
		/// </summary>
		private static DBPictureEditListViewModel<TPic, TElement> instance;


		public DBPictureEditListViewModel(TElement fkObject)
		{
			ParentElement = fkObject;
			instance = this;
		}

		private RelayICommand _AddMultipleCommand;
		public ICommand AddMultipleCommand
		{
			get
			{
				if (_AddMultipleCommand == null)
				{
					// Each selected file is mapped to a new picture and inserted in its own
					// transaction on a worker thread, while the modal progress dialog blocks the
					// caller.
					_AddMultipleCommand = new RelayICommand(p =>
					{
						var ofd = new Microsoft.Win32.OpenFileDialog
								  {
									  Filter = ImageTypeExtensions.FileDialogFilter(),
									  Multiselect = true
								  };
						if (ofd.ShowDialog() != true)
							return;

						var pd = new ProgressDialog
								 {
									 Title = AppEx.AppFindString("import"),
									 Max = ofd.FileNames.Length,
									 IsIndeterminate = false
								 };
						var d = Dispatcher.CurrentDispatcher;
						// The empty state is captured before the import. Only a list that was
						// empty is sorted by name afterwards, which assigns indexes to all new
						// pictures.
						bool isEmpty = Items.Count == 0;
                        Task.Run(() =>
						{
							try
							{
								for (int i = 0; i < ofd.FileNames.Length; i++)
								{
									// The progress value is the number of files already handled.
									// With 3 files, it shows 0, 1 and 2 before each insert.
									d.Invoke(() => pd.Value = i);

									var c = new DBPictureEditListViewModel<TPic, TElement>.Container();
									Map(c.Picture, ofd.FileNames[i]);
									ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair => InsertItem(c, ctpair));
								}
							}
							catch (Exception ex)
							{
								d.Invoke(() => MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Hand));
							}

							// The dialog is closed on success and on failure alike, so the
							// ShowDialog call below returns in both cases.
							d.Invoke(() => pd.Close());
						});

						pd.ShowDialog();

						if(isEmpty)
							SortCommand.ExecuteIfEnabled(d);
						else
							Items = null;
					});

				}

				return _AddMultipleCommand;
			}
		}

		private RelayICommand<Container> _CopyIDCommand;
		public ICommand CopyIDCommand
		{
			get
			{
				return CopyValueCommandBase(ref _CopyIDCommand, i => i.ImageIDString);
			}
		}

		private RelayICommand<Container> _CopyNameCommand;
		public ICommand CopyNameCommand
		{
			get
			{
				return CopyValueCommandBase(ref _CopyNameCommand, i => i.Picture?.Name);
			}
		}

		private RelayICommand<Container> _CopyURLCommand;
		public ICommand CopyURLCommand
		{
			get
			{
				return CopyValueCommandBase(ref _CopyURLCommand, i => InternalGetURL(i));
			}
		}

		private RelayICommand<Container> _DownloadImageCommand;
		public ICommand DownloadImageCommand
		{
			get
			{
                if (_DownloadImageCommand == null)
                {
					// Downloading needs a row, the CanViewSecuredImages access flag and a known
					// image type, because the type supplies the file extension.
					_DownloadImageCommand = new RelayICommand<Container>(p => p != null && App.User.EditorAccessFlags.HasFlag(UserAccessFlags.CanViewSecuredImages) && p.Picture.Type.HasValue,
						p =>
						{
							// If no name can be found, the displayed ID is used as the file name.
							// For example, a picture with an empty name and a known type is saved
							// as its ID followed by that type's extension.
							var fromDBName = GetDownloadName(p);
							if (string.IsNullOrWhiteSpace(fromDBName))
								fromDBName = p.ImageIDString;
							fromDBName += p.Picture.Type.Value.GetFileExtension();

							var sfd = new Microsoft.Win32.SaveFileDialog
									  {
										  Filter = "IMG|*" + p.Picture.Type.Value.GetFileExtension(),
										  FileName = fromDBName
									  };
							var res = sfd.ShowDialog();
							if (res != true)
								return;

							// The download runs without progress feedback. Errors are shown on the
							// application dispatcher.
							Task.Run(() =>
							{
								try
								{
									WebRequestHandler.SendRequest(App.User, (client) => client.DownloadFile(InternalGetURL(p), sfd.FileName));
								}
								catch (Exception ex)
								{
									Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error")));
								}
							});
						});
				}
                return _DownloadImageCommand;
			}
		}

		public TElement ParentElement
		{
			get; private set;
		}

		private RelayICommand<Container> _ReplaceImageCommand;
		public ICommand ReplaceImageCommand
		{
			get
			{
				if (_ReplaceImageCommand == null)
				{
					// The picture's data is replaced from one chosen file and saved in a single
					// transaction. UpdateItem is given null as the original because it only uses
					// the copy.
					_ReplaceImageCommand = new RelayICommand<Container>(p => p != null, p =>
					{
						var ofd = new Microsoft.Win32.OpenFileDialog
								  {
									  Filter = ImageTypeExtensions.FileDialogFilter()
								  };
						if (ofd.ShowDialog() != true)
							return;

						// Only one file can be chosen here, so Max is always 1.
						var pd = new ProgressDialog
								 {
									 Title = AppEx.AppFindString("import"),
									 Max = ofd.FileNames.Length,
									 IsIndeterminate = false
								 };
						var d = Dispatcher.CurrentDispatcher;
						Task.Run(() =>
						{
							try
							{
								ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair =>
								{
									Map(p.Picture, ofd.FileNames[0]);
									UpdateItem(null, p, ctpair);
								});
							}
							catch (Exception ex)
							{
								d.Invoke(() => MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Hand));
							}

							d.Invoke(() => pd.Close());
						});

						pd.ShowDialog();
					});

				}
				return _ReplaceImageCommand;
			}
		}

		private RelayICommand _SortCommand;
		public ICommand SortCommand
		{
			get
			{
                if (_SortCommand == null)
                {
					// All pictures of the parent are sorted by name with ImageNameComparer, and
					// their Index values are rewritten in one transaction.
					_SortCommand = new RelayICommand(p =>
					{
						ProgressDialog.Show((dlg, d) =>
						{
							dlg.Title = AppEx.AppFindString("sorting");
							dlg.IsIndeterminate = true;
							ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(transaction =>
							{
								var items = new List<TPic>();
								// Only ID, Index and Name are read, which is enough for the
								// comparer and for the updates.
								var select = new SelectBuilder
											 {
												 Fields = FieldCollection.FromMappableObject<TPic>(nameof(PictureBase.ID), nameof(PictureBase.Index), nameof(PictureBase.Name)),
												 From = TableName.FromMappableObject<TPic>(),
												 Where = FieldValueComparer.FromMappableObject<TPic>(nameof(PictureBase.ForeignKey), Operator.Equals, ParentElement.ID)
											 };
								transaction.ExecuteMap(select, (Container c) =>
								{
									items.Add(c.Picture);
									return true;
								});

								items.Sort(ImageNameComparer.Instance);
								dlg.Message = AppEx.AppFindString("saving");
								dlg.Max = items.Count;
								dlg.IsIndeterminate = false;
								for (int i = 0; i < items.Count; i++)
								{
									dlg.Increment();

									var update = new UpdateBuilder
												 {
													 SetList = KeyValuePair.FromMappableObject<TPic>(nameof(PictureBase.Index), items.Count - i),
													 TableName = TableName.FromMappableObject<TPic>(),
													 Where = FieldValueComparer.FromMappableObject<TPic>(nameof(IDObject.ID), Operator.Equals, items[i].ID)
												 };
									transaction.ExecuteNonQuery(update);
								}
							});
						});
						// Items is reset after the dialog closes, once the new indexes have been
						// written.
						Items = null;
					});
                }
				return _SortCommand;
			}
		}

        /// <summary>
        /// Returns null here; subclasses can supply a command.
        /// </summary>
        public virtual ICommand TogglePictureIsEnabledCommand
        {
            get
            {
                return null;
            }
        }

		/// <summary>
		/// The name is the file name without its extension. isMainFile is true only when that name
		/// is blank, so ".jpg" gives an empty name and true.
		/// </summary>
		protected virtual string GenerateNameFromFileName(string file, out bool isMainFile)
		{
			var filename= Path.GetFileNameWithoutExtension(file);
			isMainFile = string.IsNullOrWhiteSpace(filename);
			return filename;
		}

		protected virtual string GetDownloadName(Container container)
		{
			return container.Picture.Name;
		}

		protected override SelectBuilder GetSelelectBuilder()
		{
			// All fields of the picture table are selected, limited to pictures whose foreign key
			// equals the parent's ID.
			var select = new SelectBuilder
						 {
							 Fields = TableName.FromMappableObject<TPic>(),
							 From = TableName.FromMappableObject<TPic>(),
							 Where = FieldValueComparer.FromMappableObject<TPic>(nameof(PictureBase.ForeignKey), Operator.Equals, ParentElement.ID)
						 };
			
            // The main picture comes first, then the remaining pictures from highest Index to
            // lowest. SortCommand and List_CollectionChanged assign their indexes to match this
            // order.
            select.OrderBy = new OrderByCollecion
                             {
								OrderBy.FromMappableObject<TPic>(nameof(PictureBase.IstHauptbild), SortDirection.DESC),
								OrderBy.FromMappableObject<TPic>(nameof(PictureBase.Index), SortDirection.DESC)
                             };

			return select;
		}

		private string InternalGetURL(Container pic)
		{
			return GetURL(App.CurrentSettings.ConnectionPoint.PimServerAddress, pic);
		}

		protected abstract string GetURL(string pimServerURL, Container pic);

		/// <summary>
		/// The value that ExecuteNonQuery returns for the insert is stored as the new picture's ID.
		/// </summary>
		protected override void InsertItem(Container newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
		{
			newItem.Picture.TrySetAddedInfo(App.User);
			newItem.Picture.ID = ctpair.ExecuteNonQuery(newItem.Picture.ToInsertBuilder());
		}

		/// <summary>
		/// The edit dialog receives the copy and all pictures in the list. The result is always
		/// true, whatever the dialog returns.
		/// </summary>
		protected override bool ModifyItem(Container copy)
		{
			var n = new DBPictureBearbeiten(copy.Picture, Items.Select(i => i.Picture));
			n.ShowDialog();
			return true;
		}

		protected override void PostLoad(ObservableCollection<Container> list)
		{
			base.PostLoad(list);

			// The handler is attached to every list that is loaded, so reordering is tracked in
			// each loaded list.
			list.CollectionChanged += List_CollectionChanged;
		}

		/// <summary>
		/// This holds the first item of the last removal, so that a following add of the same
		/// object is recognised as a move.
		/// </summary>
		private object lastRemovedItem;
		private void List_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
            // Only the first old or new item is inspected. A remove followed by an add of that
            // same object counts as a reorder.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && e.OldItems.Count > 0)
                lastRemovedItem = e.OldItems[0];
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems.Count > 0 && e.NewItems[0] == lastRemovedItem)
            {
                var copyL = (ObservableCollection<Container>)sender;
                // Position 0 becomes the main picture with Index 0. Every other item gets Count
                // minus its position. With 4 items, positions 1, 2 and 3 get 3, 2 and 1, which
                // keeps the descending Index order of the list query.
                for (int i = copyL.Count - 1; i >= 0; --i)
                {
                    copyL[i].Picture.IstHauptbild = i == 0;
                    if (copyL[i].Picture.IstHauptbild)
                        copyL[i].Picture.Index = 0;
                    else
                        copyL[i].Picture.Index = copyL.Count - i;

                }

                IsLoading = true;
                Task.Run(() =>
                {
                    try
                    {
						ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(transaction =>
                        {
                            // Each row gets its own UPDATE within one shared transaction. Change
                            // info is added only when TrySetChangedInfo succeeds and the picture
                            // implements IChangedInfo.
                            foreach (var v in copyL)
                            {
								var set = new KeyValuePairCollection
										  {
											  KeyValuePair.FromMappableObject<TPic>(nameof(PictureBase.Index), v.Picture.Index),
											  KeyValuePair.FromMappableObject<TPic>(nameof(PictureBase.IstHauptbild), v.Picture.IstHauptbild),
										  };
                                if (v.Picture.TrySetChangedInfo(App.User))
                                {
                                    IChangedInfo info = (IChangedInfo)v.Picture;
                                    set.Add(KeyValuePair.FromMappableObject<TPic>(nameof(info.ChangedAt), info.ChangedAt));
                                    set.Add(KeyValuePair.FromMappableObject<TPic>(nameof(info.ChangedBy), info.ChangedBy));
                                }

								var update = new UpdateBuilder
											 {
												 SetList = set,
												 TableName = TableName.FromMappableObject<TPic>(),
												 Where = FieldValueComparer.FromMappableObject<TPic>(nameof(IDObject.ID), Operator.Equals, v.ID)
											 };
                                transaction.ExecuteNonQuery(update);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure, the error is shown and Items is reset on the UI thread.
                        // IsLoading is cleared in every case.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
                            Items = null;
                        });
                    }
                    IsLoading = false;
                });
            }            
        }

		/// <summary>
		/// Resets Items and always returns null.
		/// </summary>
		private ObservableCollection<Container> ClearItemsList()
		{
			Items = null;
			return null;
		}

		/// <summary>
		/// Only the copy is used: its change info is set, and then its own update builder is
		/// executed.
		/// </summary>
		protected override void UpdateItem(Container original, Container copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
		{
			copy.Picture.TrySetChangedInfo(App.User);
			ctpair.ExecuteNonQuery(copy.Picture.ToUpdateBuilder());
		}
	}
}
