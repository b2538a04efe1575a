// Replacement for System.DirectoryServices.AccountManagement's assembly version: above the framework's 4.0.0.0, so builds pick this assembly.
using System.Reflection;

[assembly: AssemblyVersion("4.1.0.0")]
