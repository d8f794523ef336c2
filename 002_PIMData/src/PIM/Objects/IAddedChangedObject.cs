/*
 * Joins IAddedInfo and IChangedInfo into one contract with no extra members.
 */
namespace de.BrileTia.PIM.Objects
{
    public interface IAddedChangedObject : IAddedInfo, IChangedInfo
    {
    }
}
