/*
 * Looks up and purges stored view-state rows through a LINQ to SQL data context.
 */
using System;
using System.Linq;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    public class ViewStateController : ControllerBase<ViewState, DataContextManager>
    {
        public ViewStateController() { }
        public ViewStateController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ViewState GetViewState(System.Guid viewStateGuid)
        {
            // Returns null when no row has this GUID.
            return this.CurrentDataContext.GetTable<ViewState>().Where(vs => vs.ViewStateGUID == viewStateGuid).FirstOrDefault();
        }

        public void DeleteExpired(int portalID, DateTime lastUpdateDate)
        {
            // The table name comes from the ViewState mapping, and ExecuteCommand sends {0} and
            // {1} as SQL parameters. Rows whose UpdateDate equals lastUpdateDate are kept.
            currentDataContext.ExecuteCommand

            ("DELETE FROM " + currentDataContext.Mapping.GetTable(typeof(ViewState)).TableName + " WHERE (PortalID = {0}) AND (UpdateDate < {1})", portalID, lastUpdateDate);
        }
    }
}
