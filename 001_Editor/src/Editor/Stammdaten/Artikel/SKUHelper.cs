using System;
using System.Collections.Generic;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using SqlKeyValuePair = de.BrileTia.Data.SQL.Builder.KeyValuePair;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    static class SKUHelper
    {
        /// <summary>
        /// SKU einer Variation: Artikelkennung des Artikels und Variationskennung der Variation; null, wenn eins davon fehlt.
        /// </summary>
        public static string GetSKU(ArtikelVariation item, Artikel artikel)
        {
            if (string.IsNullOrWhiteSpace(artikel?.Artikelkennung) || string.IsNullOrWhiteSpace(item.Variationskennung))
                return null;

            return artikel.Artikelkennung.Trim() + item.Variationskennung.Trim();
        }

        /// <summary>
        /// SKU2 einer Variation: Artikelkennung des Artikels und Lieferantenfarbe der Variation, durch Leerzeichen getrennt; null, wenn eins davon fehlt.
        /// </summary>
        public static string GetSKU2(ArtikelVariation item, Artikel artikel)
        {
            if (string.IsNullOrWhiteSpace(artikel?.Artikelkennung) || string.IsNullOrWhiteSpace(item.Lieferantfarbe))
                return null;

            return artikel.Artikelkennung.Trim() + " " + item.Lieferantfarbe.Trim();
        }

        /// <summary>
        /// Füllt das Feld nameofProperty der Variationen mit dem Wert von getSKUValue (in der Datenbank und in den Objekten).
        /// </summary>
        /// <param name="items">Die Variationen</param>
        /// <param name="nameofProperty">SKU oder SKU2</param>
        /// <param name="onlyEmpty">true: nur leere Felder füllen; false: alle</param>
        /// <param name="getSKUValue">Liefert den neuen Wert; null = Variation auslassen</param>
        public static void SpecialFillSku<T>(IEnumerable<T> items, string nameofProperty, bool onlyEmpty, Func<ArtikelVariation, string> getSKUValue) where T : ArtikelVariation
        {
            if (items == null) return;

            var fieldName = MappableObject.GetFieldByPropertyName<ArtikelVariation>(nameofProperty);
            var changed = new List<KeyValuePair<T, string>>();

            ConnectionHandler.SqlUseTransaction(ctpair =>
            {
                foreach (var item in items)
                {
                    var old = item.GetValueByProperty(nameofProperty) as string;
                    if (onlyEmpty && !string.IsNullOrWhiteSpace(old))
                        continue;

                    var value = getSKUValue(item);
                    if (value == null || value == old)
                        continue;

                    ctpair.ExecuteNonQuery(new UpdateBuilder
                    {
                        SetList = new SqlKeyValuePair(fieldName, value),
                        TableName = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), Operator.Equal, item.ID)
                    });
                    changed.Add(new KeyValuePair<T, string>(item, value));
                }
            });

            foreach (var pair in changed)
                pair.Key.MapByProperty(nameofProperty, pair.Value);
        }
    }
}
