namespace Fenrotor.Business.Fenrotor.ZenvaRel.Common
{
    /// <summary>
    /// Values of Configuration.MachineProvider; MachineController builds a learner only for these.
    /// </summary>
    public struct MachineProvider
    {
        public const string OpenAI = "OpenAI";
    }
}
