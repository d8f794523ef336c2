// Stand-in for de.BrileTia.Core.Mapper's string length helper (the maker's framework, not available):
// cuts a string to the MaxStringLength of the mapped property it goes to.
namespace de.BrileTia.Core.Mapper
{
    public static class StringLengthExtension
    {
        public static string ClampStringLengthToMappableMaxLength(this string value, MappableObject obj, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var max = obj.GetMap().GetField(propertyName).MaxStringLength;
            return value != null && max > 0 && value.Length > max ? value.Substring(0, max) : value;
        }
    }
}
