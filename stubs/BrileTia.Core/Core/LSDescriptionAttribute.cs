// Stand-in for de.BrileTia.Core.LSDescriptionAttribute (the maker's framework, not available): a description text on a type or member.
using System;

namespace de.BrileTia.Core
{
    [AttributeUsage(AttributeTargets.All)]
    public class LSDescriptionAttribute : Attribute
    {
        public LSDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }

        /// <summary>The description given to the member by its [LSDescription], or null.</summary>
        public static string GetDescription(System.Reflection.MemberInfo member, bool inherit)
        {
            return (GetCustomAttribute(member, typeof(LSDescriptionAttribute), inherit) as LSDescriptionAttribute)?.Description;
        }
    }
}
