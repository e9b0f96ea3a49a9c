using System;
using System.Collections.Generic;
using System.Linq;
using Fenrotor.Data.Linq;
using System.Linq.Expressions;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public class FundController : ControllerBase<Fund, DataContextManager>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FundController() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public FundController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Gets a Fund by its FundID.
        /// </summary>
        /// <param name="fundID">The FundID.</param>
        /// <returns>A fund.</returns>
        public Fund GetFund(int fundID)
        {
            // Returns null when no fund has this ID. Deleted funds are returned too.
            return CurrentDataContext.GetTable<Fund>().Where(f => f.FundID == fundID).FirstOrDefault();
        }

        /// <summary>
        /// Gets all of the Fund objects that have not been deleted.
        /// </summary>
        /// <param name="portalID">The portal ID.</param>
        /// <returns>A collection of Fund objects that are active.</returns>
        public IQueryable<Fund> GetActiveFunds(int portalID)
        {
            return GetAll().Where(f => f.PortalID == portalID && f.Deleted == false);
        }

        public IQueryable<Fund> GetActiveFundsByPortalUser(int portalID, int userID)
        {
            // Same filter as GetActiveFunds, narrowed to one owner.
            return GetAll().Where(f => f.UserID == userID && f.PortalID == portalID && f.Deleted == false);
        }

        public int GetActiveFundsCountByPortalUser(int portalID, int userID)
        {
            return GetActiveFundsByPortalUser(portalID, userID).Count();
        }

        /// <summary>
        /// Deletes a fund.
        /// </summary>
        /// <param name="f">A Fund object to delete.</param>
        public void DeleteFund(Fund f)
        {
            // Soft delete: the row is kept and only flagged, so the Deleted filters in the active
            // queries exclude it.
            f.Deleted = true;
            Update(f);
        }

        /// <summary>
        /// Gets a collection of Fund objects based on the criteria specified.
        /// </summary>
        /// <param name="sortExpression">The sort expression.</param>
        /// <param name="maximumRows">The maximum number of rows to return.</param>
        /// <param name="startRowIndex">The starting index for the collection.</param>
        /// <param name="deleted">Whether to return deleted funds.</param>
        /// <param name="portalID">The portal ID.</param>
        /// <param name="query">The search query.</param>
        /// <returns>A collection of Fund objects.</returns>
        public IQueryable<Fund> GetAll(string sortExpression, int maximumRows, int startRowIndex, bool deleted, int portalID, string query)
        {
            // The deleted flag selects either only deleted or only non-deleted funds, never both
            // at once.
            var v = GetAll().Where(u => u.PortalID == portalID && u.Deleted == deleted);

            // filter by query
            if (!string.IsNullOrEmpty(query))
            {
                var upperCaseQuery = query?.Replace("%", "").ToUpper();
                var encryptedQuery = StringCrypt.Encrypt(upperCaseQuery, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);

                // Username and email must match exactly, while first and last names match by
                // prefix. The raw query is used here, not the upper-cased copy.
                var userIDQuery = from u in CurrentDataContext.GetTable<User>()
                                  where
                                  u.Username == query ||
                                  u.Email == query ||
                                  u.FirstName.StartsWith(query) ||
                                  u.LastName.StartsWith(query)
                                  select u.UserID;


                var userIDs = userIDQuery.Distinct();

                // Keeps funds owned by any matching user. Composing the queryables lets LINQ to
                // SQL run the user lookup as part of the same SQL query.
                v = (from u in v
                         where userIDs.Contains(u.UserID)
                         select u);
            }

            // Sorting comes before Skip so that each page is cut from the same ordering given by
            // sortExpression.
            return TakeMaximumRows(Sort(v, sortExpression).Skip(startRowIndex), maximumRows);
        }

        public int GetCount(string sortExpression, int maximumRows, int startRowIndex, bool deleted, int portalID, string query)
        {
            return GetAll(sortExpression, int.MaxValue, 0, deleted, portalID, query).Count();
        }

        #region Methods

        /// <summary>
        /// Validates a Fund and returns a collection of results.
        /// </summary>
        /// <param name="fund">The Fund to validate.</param>
        /// <param name="user">The user.</param>
        /// <param name="userHostAddress">The user host address.</param>
        /// <param name="portalID">The portal ID.</param>
        /// <returns>A collection of ValidationResult objects.</returns>
        public List<ValidationResult> Validate(Fund fund, DotNetNuke.Entities.Users.UserInfo user, string userHostAddress, int portalID)
        {
            // An empty list means the fund is usable; Redeem treats any entry as failure.
            List<ValidationResult> results = new List<ValidationResult>();

            // check for null fund
            if (fund == null)
            {
                results.Add(new ValidationResult(ValidationType.InvalidFund));

                // exit
                return results;
            }

            // check for deleted, other owner, other portal, or inactive status
            if (fund.Deleted || fund.UserID != user.UserID || fund.PortalID != portalID || fund.Status != (int)FundStatusType.Active)
            {
                // Every failed check yields the same InvalidFund result, so the caller cannot tell
                // which condition failed.
                results.Add(new ValidationResult(ValidationType.InvalidFund));

                // exit
                return results;
            }

            return results;
        }

        /// <summary>
        /// Redeems an amount from the fund and inserts a FundHistory object.
        /// </summary>
        /// <param name="fund">The fund.</param>
        /// <param name="amount">The amount to redeem.</param>
        /// <param name="salesOrder">The sales order.</param>
        /// <param name="user">The user.</param>
        /// <param name="portalID">The portal ID.</param>
        /// <returns>True if the amount was redeemed; otherwise false.</returns>
        public bool Redeem(Fund fund, decimal amount, SalesOrder salesOrder, DotNetNuke.Entities.Users.UserInfo user, int portalID)
        {
            // validate
            if (fund == null || Validate(fund, user, salesOrder.UserHostAddress, portalID).Count > 0)
            {
                // fail
                return false;
            }

            // check max amount
            if (fund.Amount < amount)
            {
                // fail
                return false;
            }

            // update fund
            fund.Amount -= amount;
            // A redeem equal to the whole balance passes the check above and leaves zero; for
            // example, a 30.00 balance redeemed for 30.00 becomes 0.00.
            fund.UpdateDate = DateTime.UtcNow;
            Update(fund);

            // insert FundHistory
            FundHistory newFundHistory = new FundHistory();
            // History stores a signed adjustment, so redeeming 25.00 records -25.00, and summing a
            // fund's adjustments gives its net change.
            newFundHistory.AmountAdjustment = -1 * amount;
            newFundHistory.CreateDate = DateTime.UtcNow;
            newFundHistory.HistoryDate = DateTime.UtcNow;
            newFundHistory.Operation = (int)FundOperationType.Debit;
            newFundHistory.UpdateDate = DateTime.UtcNow;
            // FundID and SalesOrderID link this movement to both the balance and the order, so it
            // can be listed by either.
            newFundHistory.FundID = fund.FundID;
            newFundHistory.SalesOrderID = salesOrder.SalesOrderID;

            // new controller
            FundHistoryController fundHistoryController = new FundHistoryController();

            // insert
            fundHistoryController.Insert(newFundHistory);

            // success
            return true;
        }

        #endregion

        #region Validate
        /// <summary>
        /// Validates the entity.
        /// </summary>
        /// <param name="f">The entity.</param>
        /// <param name="portalID">The portal ID.</param>
        /// <returns>A ValidationResult object.</returns>
        public ValidationResult ValidateEntity(Fund f, int portalID)
        {
            // check if valid user
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                if (DotNetNuke.Entities.Users.UserController.GetUserById(portalID, f.UserID) == null)
                    return new ValidationResult(ValidationType.InvalidFavoriteEntity, "Invalid User ID.");

            // check amount
            if (f.Amount < 0)
                return new ValidationResult(ValidationType.InvalidFavoriteEntity, "Amount cannot be less than zero.");

            // check portal
            if (f.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidFavoriteEntity, "Invalid portal ID.");

            // check status
            if (!System.Enum.IsDefined(typeof(FundStatusType), f.Status))
                return new ValidationResult(ValidationType.InvalidFavoriteEntity, "Invalid Status.");

            // success
            return null;
        }
        #endregion
    }
}
