using System.Collections.Generic;
using System.IO;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    interface IGenerator
    {
        string FileName { get; }
        IEnumerable<string> Includes { get; }
        bool IncludeWinSock { get; }
        bool RequiersExternalCBlock { get; }

        /// <summary>
        /// Implementations write the output for the given types to writer, looking up names in
        /// cTypeMap.
        /// </summary>
        void Generate(IEnumerable<System.Type> types, IReadOnlyDictionary<System.Type, string> cTypeMap, StreamWriter writer);
    }
}
