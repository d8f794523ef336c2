// Stand-in for the CloneMappable extension of de.BrileTia.Core.Mapper (the maker's framework, not available):
// a new object of a derived (or the same) type with the mapped values of the source type.
namespace de.BrileTia.Core.Mapper
{
    public static class CloneMappableExtension
    {
        public static TTarget CloneMappable<TSource, TTarget>(this TSource source)
            where TSource : MappableObject
            where TTarget : TSource, new()
        {
            var copy = new TTarget();
            foreach (var field in TypeMap.Get(typeof(TSource)).Fields)
            {
                if (field.Property.CanRead && field.Property.CanWrite)
                {
                    field.Property.SetValue(copy, field.Property.GetValue(source));
                }
            }
            return copy;
        }
    }
}
