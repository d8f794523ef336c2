/*
 * Names three password kinds; with no explicit values, Text is the default zero.
 */
namespace de.BrileTia.PIM.Tools.Password
{
    public enum PasswordType
    {
        Text,
        Secret,
        PIM
    }
}
