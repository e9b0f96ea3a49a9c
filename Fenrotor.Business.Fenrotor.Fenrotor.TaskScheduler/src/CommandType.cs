/*
 * Names five command kinds with fixed values from 1; default zero names none.
 */
using System.Threading.Tasks;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    public enum CommandType
    {
        PowerShell = 1,
        SQL = 2,
        Program = 3,
        Razor = 4,
        Assembly = 5

    }
}
