// Stand-in for de.BrileTia.Core's FormatInfos (the maker's framework, not available): the switch for formatting values as text.
// The stand-ins format no values, so DoFormatting has nothing to turn off; ImportTool sets it false.
namespace de.BrileTia.Core
{
    public class FormatInfos
    {
        public static FormatInfos Default { get; } = new FormatInfos();

        public bool DoFormatting { get; set; } = true;
    }
}
