namespace RuntimeSupport
{
    /// <summary>
    /// Start-up routine of the build tooling's runtime support (the same kind as
    /// ObfuscationHelpers.RuntimeHelper in Fenrotor.Gateway.FirstData): it has nothing to set up here.
    /// </summary>
    internal static class Initializer
    {
        internal static void Initialize()
        {
        }
    }
}
