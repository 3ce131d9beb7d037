using System.Runtime.CompilerServices;

// The updater in FolderColorPicker checks downloads with SignatureVerifier; the tests reach it too.
[assembly: InternalsVisibleTo("FolderColorPicker")]
[assembly: InternalsVisibleTo("FolderColorPicker.Tests")]
