// Stand-in for de.BrileTia.Core.Mapper.CArrayLengthAttribute (the maker's framework, not available):
// the length of the C array a string or array property becomes in generated C structs.
using System;

namespace de.BrileTia.Core.Mapper
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class CArrayLengthAttribute : Attribute
    {
        public CArrayLengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }
}
