// Stand-in for de.BrileTia.Core.LSValueEventHandler (the maker's framework, not available): an event that hands over its sender and a value.
namespace de.BrileTia.Core
{
    public delegate void LSValueEventHandler<TSender, TValue>(TSender sender, TValue value);
}
