// Stand-in for the ToOneElementArray extension of de.BrileTia.Core (the maker's framework, not available).
namespace de.BrileTia.Core
{
    public static class ElementArrayExtension
    {
        /// <summary>An array holding just this item.</summary>
        public static T[] ToOneElementArray<T>(this T item) => new[] { item };
    }
}
