// Stand-in for de.BrileTia.Core's enum description helper (the maker's framework, not available): the [LSDescription] of an enum value, else its name.
using System;

namespace de.BrileTia.Core
{
    public static class EnumDescriptionExtension
    {
        public static string GetDescription(this Enum value)
        {
            var member = value.GetType().GetField(value.ToString());
            return (member == null ? null : LSDescriptionAttribute.GetDescription(member, false)) ?? value.ToString();
        }
    }
}
