using System.Collections.Generic;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Ein Platzhalter im Text des Beschreibungsgenerators: die Funktion (<see cref="Type"/>, z.B. "Name" oder "Merkmal")
    /// und ihre Parameter (z.B. Merkmaltyp und Format).
    /// </summary>
    public class DescriptionGeneratorTextPlaceholderElement
    {
        public DescriptionGeneratorTextPlaceholderElement(string type, params string[] parameters)
        {
            Type = type;
            Parameters = new List<string>(parameters ?? new string[0]);
        }

        public string Type { get; set; }

        public List<string> Parameters { get; set; }
    }
}
