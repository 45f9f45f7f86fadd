[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SYLELIN.OctEngine.Wcf.Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SYLELIN.OctEngine.Wcf.Tests")]
