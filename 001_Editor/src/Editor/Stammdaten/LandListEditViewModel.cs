/*
 * Lists Land records for editing, narrowing the base query by search text and leaving out the IDs
 * in BlackListIDs, and opens LandErstellenBearbeiten dialogs to add or change entries. The base
 * class calls these overrides; GetSelelectBuilder wraps whatever Where the base builds with the
 * blacklist condition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    internal class LandListEditViewModel : ListEditViewModel<Land, int>
    {
        #region Constructors

        public LandListEditViewModel()
        {
        }

        /// <summary>
        /// Land IDs passed here are kept out of the list by GetSelelectBuilder.
        /// </summary>
        public LandListEditViewModel(IEnumerable<long> blacklist)
        {
            BlackListIDs = blacklist;
        }

        #endregion Constructors

        #region Properties
        public IEnumerable<long> BlackListIDs { get; }
        #endregion Properties

        #region Methods

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // With blank search text only the base condition applies. Otherwise a row is included
            // when it meets the base condition or matches Bezeichnung or Alpha2Code, because the
            // base condition is ORed, not ANDed, with the search.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return base.GetAdditionalWhere();
            }
            return new OrWhere()
            {
                base.GetAdditionalWhere(),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Land>(nameof(Land.Bezeichnung), SearchText),
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<Land>(nameof(Land.Alpha2Code), SearchText)
            };

        }

        protected override Land GetNewAddItem(ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            var land = new LandErstellenBearbeiten();
            // A cancelled dialog, with a false or null result, makes this return null instead of a
            // new Land.
            if (land.ShowDialog().GetValueOrDefault() == false)
            {
                return null;
            }
            return land.Land;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            var ret = base.GetSelelectBuilder();
            if (!IEnumerableExtension.IsEmpty(BlackListIDs))
            {
                // ANDed with the existing Where, so a row must pass the base filter and must not
                // be on the blacklist.
                ret.Where = new AndWhere()
                {
                    ret.Where,
                    InBuilder<long>.CreateFromMappableObject<Land>(nameof(Land.ID), BlackListIDs, true).IsNot() //trilean not
                };
            }
            return ret;
        }


        protected override bool ModifyItem(Land copy)
        {
            var land = new LandErstellenBearbeiten(copy);
            // True only when the dialog was confirmed; a null result counts as false.
            return land.ShowDialog().GetValueOrDefault();
        }

        #endregion Methods
    }
}
