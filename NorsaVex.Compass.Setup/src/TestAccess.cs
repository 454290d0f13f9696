// The commit steps (CommitPlantList, DatabaseCommitWrapper) are internal; the tests reach them directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("NorsaVex.Compass.Setup.Tests")]
