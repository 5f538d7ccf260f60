using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("MPS08B_Application")]
[assembly: AssemblyProduct("MPS08B_Application")]
// Each part must stay at most 255: MainWindow packs them into bytes to compare with the
// module firmware version.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("MPS08B_Application.Tests")]
