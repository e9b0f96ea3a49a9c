/*
 * Holds one settable string key that names a sales register.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesRegisterData
    {
        public string SalesRegisterKey
        {
            get;
            set;
        }
    }
}
