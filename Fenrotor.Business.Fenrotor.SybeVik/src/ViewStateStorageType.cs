/*
 * Names four view-state storage locations, numbered one through four.
 */
namespace Fenrotor.Business.Fenrotor.SybeVik
{
    /// <summary>
    /// No member equals zero, so the default value matches none.
    /// </summary>
    public enum ViewStateStorageType
    {
        Page = 1,
        Memory = 2,
        File = 3,
        Database = 4
    }
}
