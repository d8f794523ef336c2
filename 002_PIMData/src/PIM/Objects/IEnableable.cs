namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Datensatz, der aus- und eingeschaltet werden kann (z. B. ein Variationsbild).</summary>
    public interface IEnableable
    {
        bool IsEnabled { get; set; }
    }
}
