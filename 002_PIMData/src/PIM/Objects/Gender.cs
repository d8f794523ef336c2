/*
 * Gender codes stored as numbers; None = 0 is the default value.
 */
namespace de.BrileTia.PIM.Objects
{
    public enum Gender
    {
        None = 0,
        Male = 1,
        Female = 2,
    }
}
