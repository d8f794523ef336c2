/*
 * Lists FTP image tracking records in an editor grid and lets the user narrow them by user,
 * product, product variation, date range, error flag and free search text. The filter properties
 * and their Select and Clear commands change the filter state, and every change sets Items to
 * null. GetSelelectBuilder turns the current filters into one AND condition and attaches it to a
 * select that joins each tracker to its user and, through its picture, to variation, product and
 * supplier. GetAdditionalWhere adds an OR search across those same joined tables when search text
 * is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI;
using de.BrileTia.UI.Toolkit.Controls.DataGrids;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// The list is typed to EditorFTPImageTracker with long keys, and its rows come from the select
    /// that GetSelelectBuilder builds, whose joined columns fill the picture, product, variation,
    /// supplier and user properties of each item.
    /// </summary>
    internal class FTPImageTrackingListBearbeitenViewModel : ListEditViewModel<EditorFTPImageTracker, long>
    {
        #region Attribute und Properties

        /// <summary>
        /// The six command fields stay null until their property is first read. The getter then
        /// builds the command once and returns that same instance on every later read.
        /// </summary>
        private RelayICommand _ClearFilterArtikelCommand;

        private RelayICommand _ClearFilterArtikelVariationCommand;

        private RelayICommand _ClearFilterUserCommand;

        /// <summary>
        /// Backing fields of the filters. Null means a filter is off, and FilterWithError set to
        /// false adds no condition.
        /// </summary>
        private ArtikelBase _FilterArtikel;

        private ArtikelVariationBase _FilterArtikelVariation;

        private EditorDateRange _FilterDate;

        private User _FilterUser;

        private bool _FilterWithError;

        private RelayICommand _SelectFilterArtikelCommand;

        private RelayICommand _SelectFilterArtikelVariationCommand;

        private RelayICommand _SelectFilterUserCommand;

        /// <summary>
        /// <see cref="ClearFilterArtikelCommand"/>
        /// </summary>
        public ICommand ClearFilterArtikelCommand
        {
            get
            {
                if (_ClearFilterArtikelCommand is null)
                {
                    // Can execute only while a product is set, so there is nothing to clear
                    // otherwise. Executing goes through the FilterArtikel setter, so Items is
                    // reset as well.
                    _ClearFilterArtikelCommand =
                        new RelayICommand(p => FilterArtikel is not null,
                            p => FilterArtikel = null);
                }

                return _ClearFilterArtikelCommand;
            }
        }

        /// <summary>
        /// "Löschen" <see cref="ICommand"/> für <see cref="FilterArtikelVariation"/>
        /// </summary>
        public ICommand ClearFilterArtikelVariationCommand
        {
            get
            {
                if (_ClearFilterArtikelVariationCommand is null)
                {
                    // Same pattern as the product clear command: enabled only while a variation is
                    // set, and cleared through the setter so Items is dropped.
                    _ClearFilterArtikelVariationCommand =
                        new RelayICommand(p => FilterArtikelVariation is not null,
                            p => FilterArtikelVariation = null);
                }

                return _ClearFilterArtikelVariationCommand;
            }
        }

        /// <summary>
        /// <see cref="ClearFilterUserCommand"/>
        /// </summary>
        public ICommand ClearFilterUserCommand
        {
            get
            {
                if (_ClearFilterUserCommand is null)
                {
                    // Enabled only while a user is set. Clearing it removes the UserID condition
                    // from the next select.
                    _ClearFilterUserCommand =
                        new RelayICommand(p => FilterUser is not null,
                            p => FilterUser = null);
                }

                return _ClearFilterUserCommand;
            }
        }

        /// <summary>
        /// Der Artikel des Datensatzes
        /// </summary>
        public ArtikelBase FilterArtikel
        {
            get => _FilterArtikel;
            set
            {
                // The setter has no equality check, so assigning the same product again still
                // raises the notification and drops the loaded Items.
                _FilterArtikel = value;
                RaisePropertyChanged(nameof(FilterArtikel));
                Items = null;
            }
        }

        /// <summary>
        /// Die Artikelvariation des Datensatzes
        /// </summary>
        public ArtikelVariationBase FilterArtikelVariation
        {
            get => _FilterArtikelVariation;
            set
            {
                _FilterArtikelVariation = value;
                RaisePropertyChanged(nameof(FilterArtikelVariation));
                Items = null;
            }
        }

        /// <summary>
        /// <see cref="FilterDate"/>
        /// </summary>
        public EditorDateRange FilterDate =>
            _FilterDate ??= new EditorDateRange(true, () => Items = null);

        /// <summary>
        /// Der Benutzer des Datensatzes
        /// </summary>
        public User FilterUser
        {
            get => _FilterUser;
            set
            {
                _FilterUser = value;
                RaisePropertyChanged(nameof(FilterUser));
                Items = null;
            }
        }

        /// <summary>
        /// <see cref="FilterWithError"/>
        /// </summary>
        public bool FilterWithError
        {
            get => _FilterWithError;
            set
            {
                // Only true adds a condition in GetSelelectBuilder. False leaves the rows
                // unrestricted by LastErrorMessage.
                _FilterWithError = value;
                RaisePropertyChanged(nameof(FilterWithError));
                Items = null;
            }
        }

        /// <summary>
        /// <see cref="SelectFilterArtikelCommand"/>
        /// </summary>
        public ICommand SelectFilterArtikelCommand
        {
            get
            {
                if (_SelectFilterArtikelCommand is null)
                {
                    _SelectFilterArtikelCommand =
                        new RelayICommand(p =>
                        {
                            // A new dialog is opened on each execution, and only a result equal to
                            // true is taken. A false or null result leaves the current filter as
                            // it was.
                            ArtikelAuswahlDialog dialog = new();

                            if (dialog.ShowDialog() == true)
                            {
                                // Assigning through the property rather than the field raises the
                                // change notification and resets Items.
                                FilterArtikel = dialog.SelectedItem;
                            } // if
                        });
                } // if

                return _SelectFilterArtikelCommand;
            }
        }

        /// <summary>
        /// "Auswählen" <see cref="ICommand"/> für <see cref="FilterArtikelVariation"/>
        /// </summary>
        public ICommand SelectFilterArtikelVariationCommand
        {
            get
            {
                if (_SelectFilterArtikelVariationCommand is null)
                {
                    _SelectFilterArtikelVariationCommand =
                        new RelayICommand(p =>
                        {
                            // The chosen variation is not checked against FilterArtikel here. A
                            // mismatch only surfaces when GetSelelectBuilder runs and throws.
                            ArtikelVariationAuswahlDialog dialog = new();

                            if (dialog.ShowDialog() == true)
                            {
                                FilterArtikelVariation = dialog.SelectedItem;
                            } // if
                        });
                } // if

                return _SelectFilterArtikelVariationCommand;
            }
        }

        /// <summary>
        /// <see cref="SelectFilterUserCommand"/>
        /// </summary>
        public ICommand SelectFilterUserCommand
        {
            get
            {
                if (_SelectFilterUserCommand is null)
                {
                    _SelectFilterUserCommand =
                        new RelayICommand(p =>
                        {
                            // Same dialog pattern for the user filter. The chosen user is later
                            // compared by ID against FTPImageTracker.UserID.
                            UserAuswahlDialog dialog = new();

                            if (dialog.ShowDialog() == true)
                            {
                                FilterUser = dialog.SelectedItem;
                            } // if
                        });
                } // if

                return _SelectFilterUserCommand;
            }
        }

        #endregion Attribute und Properties

        #region Methoden

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // With null or empty search text only the base condition applies, and none of the
            // joined-column searches below are built.
            if (String.IsNullOrEmpty(SearchText))
            {
                return base.GetAdditionalWhere();
            } // if

            IWhereBuilder idWhere = null;

            // The search text is also tried as an image ID. When TryIDToSQLID succeeds, the long
            // result is compared with the tracker's VariationPictureID; otherwise idWhere stays
            // null inside the OR.
            if (Images.TryIDToSQLID(SearchText, out long sqlID))
            {
                idWhere = FieldValueComparer.FromMappableObject<FTPImageTracker>(nameof(FTPImageTracker.VariationPictureID), Operator.Equal, sqlID);
            } // if

            // Any one branch is enough for a row to match: the picture ID, the base condition, or
            // the text found in product name, GTIN, SKU, supplier description or user name. These
            // columns belong to the tables joined in GetSelelectBuilder, so this search depends on
            // that join.
            return new OrWhere()
            {
                idWhere,
                base.GetAdditionalWhere(),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.Name), SearchText),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.GTIN), SearchText),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.SKU), SearchText),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<LieferantBase>(nameof(LieferantBase.Description), SearchText),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<User>(nameof(User.Username), SearchText)
            };
        }

        /// <summary>
        /// Gibt <see cref="SelectBuilder"/> für die Abfrage der Daten zurück
        /// </summary>
        /// <returns><see cref="SelectBuilder"/></returns>
        protected override SelectBuilder GetSelelectBuilder()
        {
            // All filter conditions are collected in this one AND. With no filter active it stays
            // empty and is still attached as Where.
            AndWhere whereBuilder = new();

            if (FilterUser is not null)
            {
                whereBuilder.Add(FieldValueComparer.FromMappableObject<FTPImageTracker>(nameof(FTPImageTracker.UserID), Operator.Equal, FilterUser.ID));
            } // if

            // This check runs before any product or variation condition is added. For example,
            // product ID 5 with a variation whose IDArtikel is 7 throws with a localized message
            // naming the variation's SKU and the product's name, instead of querying with two ID
            // conditions that cannot both hold on one joined row.
            if (FilterArtikel != null && FilterArtikelVariation != null && FilterArtikel.ID != FilterArtikelVariation.IDArtikel)
            {
                throw new InvalidOperationException(AppEx.AppFindString("variationXIsNotAVariationOfProductY", FilterArtikelVariation.SKU, FilterArtikel.Name));
            } // if

            if (FilterArtikel is not null)
            {
                // The product and variation filters compare IDs on the joined tables, not on
                // columns of the tracker itself.
                whereBuilder.Add(FieldValueComparer.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.ID), Operator.Equal, FilterArtikel.ID));
            } // if

            if (FilterArtikelVariation is not null)
            {
                whereBuilder.Add(FieldValueComparer.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.ID), Operator.Equal, FilterArtikelVariation.ID));
            } // if

            // An open range is enough to add the condition: a start date alone or an end date
            // alone passes this test.
            if (FilterDate.StartDate.HasValue || FilterDate.EndDate.HasValue)
            {
                // A row passes if either its upload time or its last check time lies in the range.
                // A record uploaded long ago but checked inside the range still shows.
                whereBuilder.Add(new OrWhere()
                {
                    WhereDateRange.FromMappableObject<FTPImageTracker>(nameof(FTPImageTracker.DateTimeUploaded), FilterDate.StartDate, FilterDate.EndDate),
                    WhereDateRange.FromMappableObject<FTPImageTracker>(nameof(FTPImageTracker.DateTimeLastCheck), FilterDate.StartDate, FilterDate.EndDate)
                });
            } // if

            if (FilterWithError)
            {
                // Adds the condition built by IsNull on LastErrorMessage with the argument true.
                whereBuilder.Add(IsNull.FromMappableObject<FTPImageTracker>(nameof(FTPImageTracker.LastErrorMessage), true));
            } // if

            // Next to the tracker table, each Field names a column of a joined type and the
            // EditorFTPImageTracker property it fills, for example VariationPicture.Name into
            // PictureName. The nested JoinBuilders form a chain of left joins: tracker to User,
            // then tracker to VariationPicture, to ArtikelVariationBase, to ArtikelBase, to
            // LieferantBase. Each On uses the mapped relation between the two types. Because every
            // join is left, a tracker whose picture, variation, product, supplier or user row is
            // absent is still returned, with those columns empty.
            return new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    TableName.FromMappableObject<FTPImageTracker>(),
                    Field.FromMappableObject<VariationPicture, EditorFTPImageTracker>(nameof(VariationPicture.Name), nameof(EditorFTPImageTracker.PictureName)),
                    Field.FromMappableObject<VariationPicture, EditorFTPImageTracker>(nameof(VariationPicture.IstHauptbild), nameof(EditorFTPImageTracker.PictureIsMainImage)),
                    Field.FromMappableObject<ArtikelBase, EditorFTPImageTracker>(nameof(ArtikelBase.Name), nameof(EditorFTPImageTracker.Artikelname)),
                    Field.FromMappableObject<ArtikelVariationBase, EditorFTPImageTracker>(nameof(ArtikelVariationBase.ID), nameof(EditorFTPImageTracker.IDArtikelVariation)),
                    Field.FromMappableObject<ArtikelVariationBase, EditorFTPImageTracker>(nameof(ArtikelVariationBase.GTIN), nameof(EditorFTPImageTracker.GTIN)),
                    Field.FromMappableObject<ArtikelVariationBase, EditorFTPImageTracker>(nameof(ArtikelVariationBase.SKU), nameof(EditorFTPImageTracker.SKU)),
                    Field.FromMappableObject<LieferantBase, EditorFTPImageTracker>(nameof(LieferantBase.Description), nameof(EditorFTPImageTracker.LieferantName)),
                    Field.FromMappableObject<User, EditorFTPImageTracker>(nameof(User.Username), nameof(EditorFTPImageTracker.UserName))
                },
                From = new JoinBuilder()
                {
                    Left = JoinBuilder.FromMappableRelation<FTPImageTracker, User>(Join.Left),
                    Join = Join.Left,
                    Right = new JoinBuilder()
                    {
                        Left = TableName.FromMappableObject<VariationPicture>(),
                        Join = Join.Left,
                        Right = new JoinBuilder()
                        {
                            Left = TableName.FromMappableObject<ArtikelVariationBase>(),
                            Join = Join.Left,
                            Right = new JoinBuilder()
                            {
                                Left = TableName.FromMappableObject<ArtikelBase>(),
                                Join = Join.Left,
                                Right = TableName.FromMappableObject<LieferantBase>(),
                                On = FieldComparer.FromMappableRelation<ArtikelBase, LieferantBase>()
                            },
                            On = FieldComparer.FromMappableRelation<ArtikelVariationBase, ArtikelBase>()
                        },
                        On = FieldComparer.FromMappableRelation<VariationPicture, ArtikelVariationBase>()
                    },
                    On = FieldComparer.FromMappableRelation<FTPImageTracker, VariationPicture>()
                },
                Where = whereBuilder
            };
        }

        protected override bool ModifyItem(EditorFTPImageTracker copy)
        {
            throw new NotImplementedException();
        }

        #endregion Methoden
    }
}
