using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;
using DotNetNuke.Common;
using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class WikiSearchView
    {
    }
}
