// Version of the replacement for System.DirectoryServices.AccountManagement: above the framework's 4.0.0.0, so that
// the build picks this assembly over the framework's reference assembly of the same name.
using System.Reflection;

[assembly: AssemblyVersion("4.1.0.0")]
