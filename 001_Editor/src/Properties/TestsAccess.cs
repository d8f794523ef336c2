// The tests (tests/PIM.Tests) reach the Editor's internal list view models and helpers below their windows.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PIM.Tests")]
