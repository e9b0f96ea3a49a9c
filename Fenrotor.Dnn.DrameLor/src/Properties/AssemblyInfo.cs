using System.Reflection;

// The module's version: ExportModule writes it into the exported settings and ImportModule only
// takes settings from version 1 on.
[assembly: AssemblyVersion("1.0.0.0")]
