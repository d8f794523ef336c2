// Stand-in for de.BrileTia.Core.IProgress (the maker's framework, not available): the progress an import reports to.
namespace de.BrileTia.Core
{
    public interface IProgress
    {
        long Maximum { get; set; }

        long Value { get; set; }

        string Message { get; set; }
    }
}
