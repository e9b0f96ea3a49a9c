using System;
using System.Security;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using DotNetNuke.Entities.Modules;
using System.Data;
using System.Transactions;
using System.Xml.Linq;
using System.Globalization;
namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogImportControl : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Imports every row of dt inside one transaction. Any exception rolls back all rows, and
		/// the wrapped message names the failing line. Returns the number of data rows read,
		/// including skipped ones.
		/// </summary>
		private int Import(DataTable dt)
		{

			ProductController pc = new ProductController();
			// Starts at 1 and is incremented before each row, so the first data row reports as
			// line 2, matching a sheet whose line 1 is the header.
			int i = 1;
			using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
			{
				try
				{
					foreach (DataRow dr in dt.Rows)
					{
						i++;
						if (IsValidRow(dr))
						{
							Product r;
							string tempValue;

							r = null;
							tempValue = dr["Action"].ToString().ToLower();
							if (tempValue == "insert")
							{
								r = new Product();
								r.CreateDate = DateTime.UtcNow;

							}
							else if (tempValue == "update")
							{
								r = pc.GetActiveProduct(int.Parse(dr["ProductID"].ToString()));
								if (r == null)
								{
									// Unlike delete, an update of an unknown or inactive ID aborts
									// the whole import.
									throw new ArgumentException("Product can not be found, Please enter a valid Product ID to update.");
								}
								if (r.PortalID != PortalId || (Seller != null && r.SellerID != Seller.SellerID))
								{
									throw new SecurityException("Product does not belong to this portal or seller.");
								}

							}
							else if (tempValue == "delete")
							{
								r = pc.GetActiveProduct(int.Parse(dr["ProductID"].ToString()));
								if (r == null)
								{
									// A missing product on delete is ignored, so deleting the same
									// ID twice does not fail.
									continue;
								}
								if (r.PortalID != PortalId || (Seller != null && r.SellerID != Seller.SellerID))
								{
									throw new SecurityException("Product does not belong to this portal or seller.");
								}
								pc.DeleteProduct(r);
								continue;

							}
							else
							{
								// Rows with an unrecognised Action are skipped silently but
								// still counted.
								continue;
							}


							r.AllowInternetOrder = bool.Parse(dr["AllowInternetOrder"].ToString());
							r.AllowPhoneOrder = bool.Parse(dr["AllowPhoneOrder"].ToString());
							r.AllowProductReview = bool.Parse(dr["AllowProductReview"].ToString());
							r.AvailabilityRule = string.IsNullOrEmpty(dr["AvailabilityRule"].ToString()) ? null : XElement.Parse(dr["AvailabilityRule"].ToString());
							r.BuyingGuide = ContentLocale.SetValue(r.BuyingGuide, dr["BuyingGuide"].ToString());
							r.BuyingGuideName = ContentLocale.SetValue(r.BuyingGuideName, dr["BuyingGuideName"].ToString());
							r.Deleted = false;
							r.DisplayOrder = int.Parse(dr["DisplayOrder"].ToString());
							r.DisplayTemplate = dr["DisplayTemplate"].ToString();
							r.DynamicFormCode = string.IsNullOrEmpty(dr["DynamicFormCode"].ToString()) ? null : XElement.Parse(dr["DynamicFormCode"].ToString());
							r.Extension = string.IsNullOrEmpty(dr["Extension"].ToString()) ? null : XElement.Parse(dr["Extension"].ToString());
							r.FAQ = ContentLocale.SetValue(r.FAQ, dr["FAQ"].ToString());
							r.FAQName = ContentLocale.SetValue(r.FAQName, dr["FAQName"].ToString());
							r.Featured = bool.Parse(dr["Featured"].ToString());
							r.MetaDescription = ContentLocale.SetValue(r.MetaDescription, dr["MetaDescription"].ToString());
							r.MetaKeywords = ContentLocale.SetValue(r.MetaKeywords, dr["MetaKeywords"].ToString());
							r.Name = ContentLocale.SetValue(r.Name, dr["Name"].ToString());
							r.Overview = ContentLocale.SetValue(r.Overview, dr["Overview"].ToString());
							r.OverviewName = ContentLocale.SetValue(r.OverviewName, dr["OverviewName"].ToString());
							r.PageTitle = ContentLocale.SetValue(r.PageTitle, dr["PageTitle"].ToString());
							r.PortalID = PortalId;
							r.ProductDetailUrl = dr["ProductDetailUrl"].ToString();
							// An empty ProductKey gets a new GUID. On update, that replaces the
							// existing key rather than keeping it.
							r.ProductKey = string.IsNullOrEmpty(dr["ProductKey"].ToString()) ? Guid.NewGuid().ToString() : dr["ProductKey"].ToString();
							r.ProductType = int.Parse(dr["ProductType"].ToString());
							r.Published = bool.Parse(dr["Published"].ToString());
							r.RedirectUrl = dr["RedirectUrl"].ToString();
							// A current Seller always overrides the SellerID column, so a seller
							// cannot import products for another seller.
							r.SellerID = (Seller != null) ? Seller.SellerID : (!string.IsNullOrEmpty(dr["SellerID"].ToString()) ? int.Parse(dr["SellerID"].ToString()) : (int?)null);
							r.ShowAddToCart = bool.Parse(dr["ShowAddToCart"].ToString());
							r.ShowAddToWishList = bool.Parse(dr["ShowAddToWishList"].ToString());
							r.ShowBuyNow = bool.Parse(dr["ShowBuyNow"].ToString());
							r.ShowInventory = bool.Parse(dr["ShowInventory"].ToString());
							r.ShowMSRP = bool.Parse(dr["ShowMSRP"].ToString());
							r.ShowPrice = bool.Parse(dr["ShowPrice"].ToString());
							r.ShowQuantity = bool.Parse(dr["ShowQuantity"].ToString());
							r.ShowRewardPoints = bool.Parse(dr["ShowRewardPoints"].ToString());
							r.ShowSavings = bool.Parse(dr["ShowSavings"].ToString());
							r.ShowSeeDetails = bool.Parse(dr["ShowSeeDetails"].ToString());
							r.ShowSKU = bool.Parse(dr["ShowSKU"].ToString());
							r.ShowSocialShare = bool.Parse(dr["ShowSocialShare"].ToString());
							r.ShowUpdate = bool.Parse(dr["ShowUpdate"].ToString());
							r.Specifications = ContentLocale.SetValue(r.Specifications, dr["Specifications"].ToString());
							r.SpecificationsName = ContentLocale.SetValue(r.SpecificationsName, dr["SpecificationsName"].ToString());
							// Dates are parsed with the invariant culture as portal-local time and
							// stored as UTC. An empty cell clears the date.
							r.StartDate = (!string.IsNullOrEmpty(dr["StartDate"].ToString())) ? TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr["StartDate"].ToString(), CultureInfo.InvariantCulture), PortalSettings.TimeZone) : (DateTime?)null;
							r.StopDate = (!string.IsNullOrEmpty(dr["StopDate"].ToString())) ? TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr["StopDate"].ToString(), CultureInfo.InvariantCulture), PortalSettings.TimeZone) : (DateTime?)null;
							r.Summary = ContentLocale.SetValue(r.Summary, dr["Summary"].ToString());
							r.Terms = ContentLocale.SetValue(r.Terms, dr["Terms"].ToString());
							r.TermsName = ContentLocale.SetValue(r.TermsName, dr["TermsName"].ToString());
							r.UpdateDate = DateTime.UtcNow;
							r.UrlName = ContentLocale.SetValue(r.UrlName, dr["UrlName"].ToString());

							var errors = pc.ValidateEntity(r, PortalId);
							if (errors != null)
							{

								throw new ArgumentException("Error in line  " + errors.LocalMessage);
							}
							// ProductID is 0 only for rows created above as "insert", so it
							// selects insert versus update.
							if (r.ProductID == 0)
							{
								pc.Insert(r);

							}
							else
							{
								pc.Update(r);
							}

						}

					}
					// Without this call, disposing the scope rolls back every insert, update and
					// delete made so far.
					scope.Complete();

				}
				catch (Exception ex)
				{
					// The row counter has already been advanced for the failing row, so the
					// reported line is that row. The original exception is kept as the inner
					// exception.
					throw new ArgumentException("Data Import not successful. \r The data import process is aborted at : line " + i + ". \r The error description is as follow:  \r" + ex.Message, ex);

				}
			}
			// Cache clearing and module sync run only after a committed import. An exception above
			// skips them.
			pc.RemoveCache(PortalId);
			ModuleController moduleController = new ModuleController();
			foreach (ModuleInfo i1 in moduleController.GetModulesByDefinition(PortalId, Global.ModuleDefinitionNames.ProductDetail))
			{
				ModuleController.SynchronizeModule(i1.ModuleID);
			}
			// Undoes the initial offset of 1, e.g. 3 rows leave i at 4 and return 3.
			return i - 1;

		}
		}
}
