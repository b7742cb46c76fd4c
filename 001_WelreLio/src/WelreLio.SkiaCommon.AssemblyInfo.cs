using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("WelreLio.SkiaCommon")]
[assembly: AssemblyProduct("WelreLio.Reference")]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]

[assembly: AssemblyVersion("12.0.93.0")]
[assembly: AssemblyFileVersion("12.2.28.0")]
[assembly: AssemblyInformationalVersion("12.2.28 r")]
