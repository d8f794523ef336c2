/*
 * Adds rating filters to SELECT queries and writes ratings of RatableIDAddedChangedObject rows
 * back to the database. A short filter text is parsed into conditions on a computed ratingpercent
 * column. That column is added to the select list and the conditions go into HAVING. The update
 * helpers refresh an object's ratings and issue an UPDATE of Rating and MaxRating for its ID.
 */
using System;
using System.Collections.Generic;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Enums;
using MySqlConnector;

namespace de.BrileTia.PIM.Data;

public static class RatableIDAddedChangedObjectHelper
{
    public static SelectBuilder AddRatingFilter<T>(this SelectBuilder sb, string filterChar) where T : RatableIDAddedChangedObject
    {
        if(string.IsNullOrWhiteSpace(filterChar)) return sb;
        IWhereBuilder ifilt = ParseFilterString(filterChar, "ratingpercent");
        if(ifilt != null)
        {
            // If Fields is not already a FieldCollection, it is wrapped in a new one and assigned
            // back before the column is added.
            FieldCollection selectFields = sb.Fields as FieldCollection ?? (FieldCollection)(sb.Fields = new FieldCollection(sb.Fields)) ;
            // Percent is Rating divided by MaxRating, with a missing Rating read as 0 and a
            // missing MaxRating as 1. A row without any ratings therefore yields 0.
            selectFields.Add(new MultiFunction
            {
                Left = new IfNull(Field.FromMappableObject<T>(nameof(RatableIDAddedChangedObject.Rating)), 0),
                Right = new IfNull(Field.FromMappableObject<T>(nameof(RatableIDAddedChangedObject.MaxRating)), 1),
                Operator = MathSymbol.Devide,
                Alias = "ratingpercent"
            });
            AndWhere allFilters = sb.Having as AndWhere;
            // An existing HAVING that is not an AndWhere is combined with the new filter in a
            // fresh AndWhere. An existing AndWhere just receives the filter.
            if(allFilters == null) sb.Having = new AndWhere(sb.Having, ifilt);
            else allFilters.Add(ifilt);

        }
        return sb;
    }

    /// <summary>
    /// A leading '!' negates the whole OR group, but only when more text follows. Each pass parses
    /// one block and then steps past the character ParseBlock stopped on. For letters X and Y known
    /// to Rating, "X,Y" parses X and skips it. The comma then forms an empty block that yields null
    /// and is skipped, and Y is parsed last. A single unnegated filter is returned on its own, and
    /// no filters gives null.
    /// </summary>
    private static IWhereBuilder ParseFilterString(string str, string percentSQLFieldName)
    {
        OrWhere filters = [];
        int i = 0;
        if(str.Length > 1 && str[0] == '!')
        {
            filters.IsNot = true;
            i++;
        }
        while(str.Length > i)
        {
            IWhereBuilder w = ParseBlock(str, ref i, percentSQLFieldName);
            if(w != null) filters.Add(w);
            i++;
        }

        if(filters.Count == 0) return null;
        else if(filters.Count == 1 && !filters.IsNot) return filters[0];
        else return filters;
    }
    private static IWhereBuilder ParseBlock(string str, ref int i, string percentSQLFieldName)
    {
        Operator ocomp = Operator.Equals;
        double? percentFilterValue = null;
        string percentLetter = null;
        while(str.Length > i)
        {
            if(str[i] == '<') ocomp = Operator.Lower;
            else if(str[i] == '>') ocomp = Operator.Higher;
            else if(str[i] == ',') break;
            else
            {
                int? index = Rating.FindIndex(str[i].ToString());
                // A character Rating does not know ends the block without a filter.
                if(!index.HasValue) break;
                percentFilterValue = Rating.LetterToPercente(str[i].ToString());
                percentLetter = str[i].ToString();
                break;
            }
            i++;
        }
        // With '<' or '>', the letter's single percent value is compared directly instead of its
        // range.
        if(percentFilterValue.HasValue)
        {
            if(ocomp == Operator.Equals)
            {
                // A bare letter matches its range, at least minBound and below maxBound. A missing
                // bound drops that side of the range.
                Rating.LetterToBounds(percentLetter, out double? minBound, out double? maxBound);
                AndWhere allFilters = [];
                if(minBound.HasValue)
                    allFilters.Add(new FieldValueComparer(percentSQLFieldName, Operator.EqualsOrHigher, minBound));
                if(maxBound.HasValue)
                    allFilters.Add(new FieldValueComparer(percentSQLFieldName, Operator.Lower, maxBound));
                return (allFilters.Count == 1) ? allFilters[0] : allFilters;
            }
            else
                return new FieldValueComparer(percentSQLFieldName, ocomp, percentFilterValue);
        }
        return null;
    }


    /// <summary>
    /// Builds an UPDATE that sets Rating and MaxRating on the row whose ID equals obj.ID, using the
    /// current property values.
    /// </summary>
    public static UpdateBuilder ToUpdateRatingBuilder<T>(this T obj) where T : RatableIDAddedChangedObject
    {
        return new UpdateBuilder
        {
            SetList = new KeyValuePairCollection
            {
                KeyValuePair.FromMappableObject<T>(nameof(RatableIDAddedChangedObject.Rating), obj.Rating),
                KeyValuePair.FromMappableObject<T>(nameof(RatableIDAddedChangedObject.MaxRating), obj.MaxRating)

            },
            TableName = TableName.FromMappableObject<T>(),
            Where = FieldValueComparer.FromMappableObject<T>(nameof(IDObject.ID), Operator.Equals, obj.ID)
        };
    }

    public static void TryClearRating(this object obj)
    {
        // Objects that are not RatableIDAddedChangedObject are ignored.
        if(obj is RatableIDAddedChangedObject rt) rt.RefreshRatings();
    }

    public static void UpdateRatingInDB<T>(this T obj) where T : RatableIDAddedChangedObject
    {
        // Ratings are refreshed before the update is built, so the refreshed values are the ones
        // written.
        obj.RefreshRatings();
        ConnectionHandler<MySqlConnection,MySqlCommand,MySqlDataReader,MySqlTransaction,MySqlConnectionStringBuilder>.SqlExecuteNonQuery(obj.ToUpdateRatingBuilder());
    }
}
