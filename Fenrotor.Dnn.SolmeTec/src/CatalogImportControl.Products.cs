/*
 * Imports product rows from a DataTable into the catalog, inserting, updating or deleting each one
 * according to its Action column. Every row runs inside one ReadCommitted transaction scope, so a
 * failure on any row undoes the whole import and is rethrown with the row's line number. Updates
 * and deletes are refused for products outside the current portal or, when a Seller is set,
 * outside that seller. After the scope commits, the portal's product cache is cleared and each
 * ProductDetail module in the portal is synchronized.
 */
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
		/// Returns how many rows were visited, counting invalid, skipped and deleted rows as well;
		/// three data rows take i from 1 to 4, so 3 is returned.
		/// </summary>
		private int Import(DataTable dt)
		{

			ProductController pc = new ProductController();
			int i = 1;
			// Nothing is committed unless scope.Complete() is reached; leaving the using block any
			// other way rolls back every row already written.
			using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
			{
				try
				{
					foreach (DataRow dr in dt.Rows)
					{
						i++;
						if (IsValidRow(dr))
						{
							Product product;
							string tempValue;

							product = null;
							// ToLower makes the match case-insensitive, so "Insert" and "INSERT"
							// both select the insert branch.
							tempValue = dr["Action"].ToString().ToLower();
							if (tempValue == "insert")
							{
								product = new Product();
								product.CreateDate = DateTime.UtcNow;

							}
							else if (tempValue == "update")
							{
								// int.Parse throws on an empty or non-numeric ProductID, and the
								// catch below turns that into an abort of the whole import.
								product = pc.GetActiveProduct(int.Parse(dr["ProductID"].ToString()));
								if (product == null)
								{
									throw new ArgumentException("Product can not be found, Please enter a valid Product ID to update.");
								}
								// When Seller is null, only the portal is checked, so any seller's
								// product in this portal can be updated.
								if (product.PortalID != PortalId || (Seller != null && product.SellerID != Seller.SellerID))
								{
									throw new SecurityException("Product does not belong to this portal or seller.");
								}

							}
							else if (tempValue == "delete")
							{
								product = pc.GetActiveProduct(int.Parse(dr["ProductID"].ToString()));
								if (product == null)
								{
									// Unlike update, a delete of a product that cannot be found is
									// skipped rather than treated as an error.
									continue;
								}
								if (product.PortalID != PortalId || (Seller != null && product.SellerID != Seller.SellerID))
								{
									throw new SecurityException("Product does not belong to this portal or seller.");
								}
								pc.DeleteProduct(product);
								continue;

							}
							else
							{
								// Rows with an unrecognised Action are skipped silently but
								// still counted.
								continue;
							}


							// From here on, insert and update both overwrite every mapped field
							// from the row. bool.Parse accepts only "true" or "false" in any
							// letter case, so a blank cell in any of these columns aborts the
							// import.
							product.AllowInternetOrder = bool.Parse(dr["AllowInternetOrder"].ToString());
							product.AllowPhoneOrder = bool.Parse(dr["AllowPhoneOrder"].ToString());
							product.AllowProductReview = bool.Parse(dr["AllowProductReview"].ToString());
							product.AvailabilityRule = string.IsNullOrEmpty(dr["AvailabilityRule"].ToString()) ? null : XElement.Parse(dr["AvailabilityRule"].ToString());
							// The product's current value is passed in with the cell text. On
							// insert it is the new Product's initial value.
							product.BuyingGuide = ContentLocale.SetValue(product.BuyingGuide, dr["BuyingGuide"].ToString());
							product.BuyingGuideName = ContentLocale.SetValue(product.BuyingGuideName, dr["BuyingGuideName"].ToString());
							product.Deleted = false;
							product.DisplayOrder = int.Parse(dr["DisplayOrder"].ToString());
							product.DisplayTemplate = dr["DisplayTemplate"].ToString();
							product.DynamicFormCode = string.IsNullOrEmpty(dr["DynamicFormCode"].ToString()) ? null : XElement.Parse(dr["DynamicFormCode"].ToString());
							product.Extension = string.IsNullOrEmpty(dr["Extension"].ToString()) ? null : XElement.Parse(dr["Extension"].ToString());
							product.FAQ = ContentLocale.SetValue(product.FAQ, dr["FAQ"].ToString());
							product.FAQName = ContentLocale.SetValue(product.FAQName, dr["FAQName"].ToString());
							product.Featured = bool.Parse(dr["Featured"].ToString());
							product.MetaDescription = ContentLocale.SetValue(product.MetaDescription, dr["MetaDescription"].ToString());
							product.MetaKeywords = ContentLocale.SetValue(product.MetaKeywords, dr["MetaKeywords"].ToString());
							product.Name = ContentLocale.SetValue(product.Name, dr["Name"].ToString());
							product.Overview = ContentLocale.SetValue(product.Overview, dr["Overview"].ToString());
							product.OverviewName = ContentLocale.SetValue(product.OverviewName, dr["OverviewName"].ToString());
							product.PageTitle = ContentLocale.SetValue(product.PageTitle, dr["PageTitle"].ToString());
							product.PortalID = PortalId;
							product.ProductDetailUrl = dr["ProductDetailUrl"].ToString();
							// A blank ProductKey gets a fresh GUID, even on update, so an existing
							// product's key is replaced whenever the cell is left empty.
							product.ProductKey = string.IsNullOrEmpty(dr["ProductKey"].ToString()) ? Guid.NewGuid().ToString() : dr["ProductKey"].ToString();
							product.ProductType = int.Parse(dr["ProductType"].ToString());
							product.Published = bool.Parse(dr["Published"].ToString());
							product.RedirectUrl = dr["RedirectUrl"].ToString();
							// The current Seller always wins over the SellerID column. Without a
							// Seller, an empty column stores null.
							product.SellerID = (Seller != null) ? Seller.SellerID : (!string.IsNullOrEmpty(dr["SellerID"].ToString()) ? int.Parse(dr["SellerID"].ToString()) : (int?)null);
							product.ShowAddToCart = bool.Parse(dr["ShowAddToCart"].ToString());
							product.ShowAddToWishList = bool.Parse(dr["ShowAddToWishList"].ToString());
							product.ShowBuyNow = bool.Parse(dr["ShowBuyNow"].ToString());
							product.ShowInventory = bool.Parse(dr["ShowInventory"].ToString());
							product.ShowMSRP = bool.Parse(dr["ShowMSRP"].ToString());
							product.ShowPrice = bool.Parse(dr["ShowPrice"].ToString());
							product.ShowQuantity = bool.Parse(dr["ShowQuantity"].ToString());
							product.ShowRewardPoints = bool.Parse(dr["ShowRewardPoints"].ToString());
							product.ShowSavings = bool.Parse(dr["ShowSavings"].ToString());
							product.ShowSeeDetails = bool.Parse(dr["ShowSeeDetails"].ToString());
							product.ShowSKU = bool.Parse(dr["ShowSKU"].ToString());
							product.ShowSocialShare = bool.Parse(dr["ShowSocialShare"].ToString());
							product.ShowUpdate = bool.Parse(dr["ShowUpdate"].ToString());
							product.Specifications = ContentLocale.SetValue(product.Specifications, dr["Specifications"].ToString());
							product.SpecificationsName = ContentLocale.SetValue(product.SpecificationsName, dr["SpecificationsName"].ToString());
							// Dates are parsed with the invariant culture, read as portal-local
							// time and stored as UTC. An empty cell stores null.
							product.StartDate = (!string.IsNullOrEmpty(dr["StartDate"].ToString())) ? TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr["StartDate"].ToString(), CultureInfo.InvariantCulture), PortalSettings.TimeZone) : (DateTime?)null;
							product.StopDate = (!string.IsNullOrEmpty(dr["StopDate"].ToString())) ? TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr["StopDate"].ToString(), CultureInfo.InvariantCulture), PortalSettings.TimeZone) : (DateTime?)null;
							product.Summary = ContentLocale.SetValue(product.Summary, dr["Summary"].ToString());
							product.Terms = ContentLocale.SetValue(product.Terms, dr["Terms"].ToString());
							product.TermsName = ContentLocale.SetValue(product.TermsName, dr["TermsName"].ToString());
							product.UpdateDate = DateTime.UtcNow;
							product.UrlName = ContentLocale.SetValue(product.UrlName, dr["UrlName"].ToString());

							// Any validation error aborts the whole import, not just this row.
							var errors = pc.ValidateEntity(product, PortalId);
							if (errors != null)
							{

								throw new ArgumentException("Error in line  " + errors.LocalMessage);
							}
							// Only the insert branch creates a new Product, so a ProductID of 0
							// marks it for Insert.
							if (product.ProductID == 0)
							{
								pc.Insert(product);

							}
							else
							{
								pc.Update(product);
							}

						}

					}
					// Reached only after every row has succeeded; this commits all inserts,
					// updates and deletes together.
					scope.Complete();

				}
				catch (Exception ex)
				{
					// The original exception is kept as the inner exception. i is the line of the
					// row that failed.
					throw new ArgumentException("Data Import not successful. \r The data import process is aborted at : line " + i + ". \r The error description is as follow:  \r" + ex.Message, ex);

				}
			}
			// Runs only after a successful commit, because the catch rethrows and skips the cache
			// clearing and module sync.
			pc.RemoveCache(PortalId);
			ModuleController moduleController = new ModuleController();
			foreach (ModuleInfo i1 in moduleController.GetModulesByDefinition(PortalId, Global.ModuleDefinitionNames.ProductDetail))
			{
				ModuleController.SynchronizeModule(i1.ModuleID);
			}
			return i - 1;

		}
		}
}
