// Stand-in for de.BrileTia.Core.LSNameAttribute (the maker's framework, not available): a display name/info text of a member.
using System;
using System.Reflection;

namespace de.BrileTia.Core
{
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class LSNameAttribute : Attribute
    {
        public LSNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The name given to the member by its [LSName], or null.</summary>
        public static string GetName(MemberInfo member, bool inherit)
        {
            return (GetCustomAttribute(member, typeof(LSNameAttribute), inherit) as LSNameAttribute)?.Name;
        }
    }
}
