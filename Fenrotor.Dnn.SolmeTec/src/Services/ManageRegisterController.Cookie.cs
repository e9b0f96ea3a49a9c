using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public partial class ManageRegisterController
    {
        // The name of the sales register cookie (followed by the portal id), as the sales
        // register service reads it.
        private const string GUID = Constants.SALES_REGISTER_COOKIE;
    }
}
