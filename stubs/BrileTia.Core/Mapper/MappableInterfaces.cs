// Stand-in for de.BrileTia.Core.Mapper.IMappableNotifyPropertyChanged and IIDObject (the maker's framework, not available):
// a mappable object that reports changes, an object with an ID, and the mapper's calls on them.
using System.ComponentModel;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.Core.Mapper
{
    public interface IMappableNotifyPropertyChanged : IMappable, INotifyPropertyChanged
    {
    }

    public interface IIDObject
    {
        long ID { get; set; }
    }

    public static class MappableInterfaceExtensions
    {
        /// <summary>A new object of the same type: a mappable object with the same mapped values, any other with the same public properties.</summary>
        public static T CloneProperties<T>(this T obj)
        {
            if (obj is MappableObject mappable)
            {
                return (T)(object)mappable.CloneProperties();
            }
            var copy = (T)System.Activator.CreateInstance(obj.GetType(), true);
            foreach (var property in obj.GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(copy, property.GetValue(obj));
                }
            }
            return copy;
        }

        /// <summary>Copies the mapped values of source onto obj (each setter raises its change).</summary>
        public static void UpdateProperties<T>(this T obj, T source) where T : IMappable
        {
            var target = (MappableObject)(object)obj;
            foreach (var field in target.GetMap().Fields)
            {
                if (field.Property.CanRead && field.Property.CanWrite)
                {
                    field.Property.SetValue(target, field.Property.GetValue(source));
                }
            }
        }

        public static InsertIntoBuilder ToInsertBuilder<T>(this T obj, bool includePrimaryKeys) where T : IMappable => ((MappableObject)(object)obj).ToInsertBuilder(includePrimaryKeys);

        public static UpdateBuilder ToUpdateBuilder<T>(this T obj) where T : IMappable => ((MappableObject)(object)obj).ToUpdateBuilder();

        public static DeleteBuilder ToDeleteBuilder<T>(this T obj) where T : IMappable => ((MappableObject)(object)obj).ToDeleteBuilder();
    }
}
