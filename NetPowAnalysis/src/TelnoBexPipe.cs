using System;

namespace NetPowAnalysis
{
    /// <summary>
    /// The pipe on which the TelnoBex service serves ITelnoBexServer and NetPowAnalysisManager calls it.
    /// The TelnoBex project compiles this same file, so both sides use one name. The setting TELNOBEX_PIPE (an environment
    /// variable) overrides it, so a test can serve a pipe of its own.
    /// </summary>
    internal static class TelnoBexPipe
    {
        public static string Name => Environment.GetEnvironmentVariable("TELNOBEX_PIPE") ?? "TelnoBexServer";
    }
}
