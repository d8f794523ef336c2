/*
 * Builds a LIKE-based WHERE clause for one property from a user filter string. Terms are separated
 * by commas. A '*' becomes '%'; a term without '*' is wrapped in '%' so that it matches anywhere;
 * a '!' anywhere in a term negates it. Positive terms are combined with OR and negated terms with
 * AND, and when both kinds exist the two groups are joined with AND.
 */
using System.Linq;
using System.Text;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.PIM.Editor
{
    internal static class FilterHelper
    {
        public static void AddLikeWhereFrontBackWhitespaceBuilder<T>(this WhereCollection whereCollection, string nameofProperty, string value, bool includeTableName = true) where T : MappableObject
        {
            // The clause is added only if parsing produced one, so a null or whitespace filter
            // leaves the collection unchanged.
            var where = ParseFilterExpression<T>(nameofProperty, value, includeTableName);
            if (where != null)
                whereCollection.Add(where);
        }

        public static IWhereBuilder ParseFilterExpression<T>(string nameofProperty, string filter, bool includeTableName) where T : MappableObject
        {
            if (string.IsNullOrWhiteSpace(filter))
                return null;

            var orCollection = new OrWhere();
            var andCollection = new AndWhere();
            // Each call consumes one term from filter through ref, and the loop ends when the
            // remaining text is empty.
            while (true)
            {
                var block = ParseExpressionBlock<T>(nameofProperty, ref filter, out var isNot, includeTableName);
                if (block == null)
                    break;
                if (isNot)
                    andCollection.Add(block);
                else
                    orCollection.Add(block);
            }

            // For "ab,!c*", "ab" goes into the OR group as '%ab%', and the negated 'c%' goes into
            // the AND group. Both groups are then joined under one AndWhere.
            if (orCollection.HasValues && andCollection.HasValues)
            {
                var comparer = new AndWhere();
                comparer.Add(orCollection);
                comparer.Add(andCollection);
                return comparer;
            }
            else if (orCollection.HasValues)
            {
                return orCollection;
            }
            else if (andCollection.HasValues)
            {
                return andCollection;
            }

            return null;
        }

        /// <summary>
        /// Reads characters up to the first comma. A '!' is dropped and sets isNot wherever it
        /// appears, so "a!b" behaves like "!ab". An empty term, as in "a,,b", gives the pattern
        /// "%%". The capacity allows for the two '%' added below.
        /// </summary>
        private static IWhereBuilder ParseExpressionBlock<T>(string nameofProperty, ref string value, out bool isNot, bool includeTableName) where T : MappableObject
        {
            isNot = false;
            if (string.IsNullOrEmpty(value))
                return null;

            var hasWildcards = false;
            var sb = new StringBuilder(value.Length + 2);
            int i = 0;
            for (; i < value.Length; i++)
            {
                if (value[i] == ',')
                    break;

                switch (value[i])
                {
                    case '!':
                        isNot = true;
                        break;

                    case '*':
                        sb.Append('%');
                        hasWildcards = true;
                        break;

                    default:
                        sb.Append(value[i]);
                        break;
                }
            }

            // Skips the comma. At the end of the text Substring(i) gives an empty string, so the
            // next call returns null and the loop stops. This means a trailing comma adds no term.
            if (i < value.Length)
                value = value.Substring(i + 1);
            else
                value = value.Substring(i);

            // "abc" becomes "%abc%", while "ab*" becomes "ab%" and so matches only values that
            // start with "ab".
            if (!hasWildcards)
            {
                sb.Insert(0, '%');
                sb.Append('%');
            }

            var like = Like.FromMappableObject<T>(nameofProperty, sb.ToString(), includeTableName);
            // A negated term is returned as an OR of the LIKE with IsNot set and an IsNull
            // condition on the same property.
            if (isNot)
            {
                like.IsNot = true;
                var temp = new OrWhere();
                temp.Add(like);
                temp.Add(IsNull.FromMappableObject<T>(nameofProperty, false, includeTableName));
                return temp;
            }
            else
            {
                return like;
            }
        }
    }
}
