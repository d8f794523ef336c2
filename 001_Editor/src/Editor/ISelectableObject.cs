using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>Ein Listeneintrag, den der Benutzer markieren kann (für Aktionen auf mehreren Einträgen).</summary>
    public interface ISelectableObject
    {
        bool IsSelected { get; set; }
    }

    /// <summary>Ein markierbarer Datensatz mit ID.</summary>
    public interface ISelectableIDObject : ISelectableObject, IIDObject
    {
    }
}
