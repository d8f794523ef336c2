// RatableIDAddedChangedObjectHelper.cs imports this namespace; the object model keeps its enums in
// de.BrileTia.PIM.Objects itself (their callers import only that), so this namespace holds no type yet.
namespace de.BrileTia.PIM.Objects.Enums
{
}
