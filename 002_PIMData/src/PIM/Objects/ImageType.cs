/*
 * Known image types; JPEG = 0 is the only member.
 */
namespace de.BrileTia.PIM.Objects
{
    public enum ImageType
    {
        JPEG = 0,
    }
}
