/*
 * Contract for records carrying a Freigegeben flag; Lieferant implements it.
 */
namespace de.BrileTia.PIM.Objects
{
    public interface IFreigabe
    {
        bool Freigegeben { get; set; }
    }
}
