using System.Runtime.CompilerServices;

// The test project reaches the internal commands and drivers.
[assembly: InternalsVisibleTo("Tests")]
