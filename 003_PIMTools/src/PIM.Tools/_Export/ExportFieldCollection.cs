/*
 * Builds an export field list from the mapping metadata of a mappable type. Each mapped field that
 * is valid for reading with conversion becomes a field reference. Its alias is the table name, an
 * underscore and the property name, so equal property names from different tables get different
 * aliases.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Text;

namespace de.BrileTia.PIM.Tools.Export
{
    public static class ExportFieldCollection
    {
        #region Public Methods

        public static FieldCollection FromMappableObject<T>() where T : MappableObject
        {
            var map = MappableObject.GetMap<T>();
            var fields = new FieldCollection();

            foreach (var fieldInfo in map.Fields)
            {
                if (fieldInfo.DirectionIsValid(MapDirection.Read, MapConversionFlags.Convert))
                {
                    var field = new Field(new MappableFieldReference(map, fieldInfo, true));
                    field.Alias = map.TableName + "_" + fieldInfo.Property.Name;
                    fields.Add(field);
                }
            }

            return fields;
        }

        #endregion Public Methods
    }
}
