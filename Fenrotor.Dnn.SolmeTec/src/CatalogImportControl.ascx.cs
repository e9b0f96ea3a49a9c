/*
 * Imports catalog rows from a DataTable into the store, with one method for categories and one for
 * product attributes. Each method walks the rows in order inside one read-committed
 * TransactionScope and reads an action that creates, updates or deletes an entity. For create and
 * update it fills the entity from the row's columns, validates it through its controller, and then
 * inserts or updates it. Any failure is rethrown as an ArgumentException carrying the row number,
 * and the scope is left without Complete. Keys in the rows are resolved to IDs through in-memory
 * maps built before the loop, and the controller's portal cache is cleared only after a successful
 * run.
 */
using System.Linq;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogImportControl : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Returns the count of rows in dt, blank ones included: rowNumber starts at 1 and rises
		/// once per row, so 3 rows leave it at 4 and the method returns 3. The first data row is
		/// therefore reported as row 2 in error messages.
		/// </summary>
		private int ProcessCategoryRows(System.Data.DataTable dt)
		{
			// Build hash of CategoryKey to ID
			// This speeds up processing of Parent Category Key while importing
			Fenrotor.Business.Fenrotor.SolmeTec.CategoryController categoryController = new Fenrotor.Business.Fenrotor.SolmeTec.CategoryController();
			int rowNumber = 1;
			// Maps each CategoryKey to its ID. It starts with the portal's stored categories and
			// is kept in step with inserts, key changes and deletes during the loop, so a row can
			// name as parent a category created by an earlier row of the same import.
			System.Collections.Generic.Dictionary<string, int> CategoryKeyHash = new System.Collections.Generic.Dictionary<string, int>();
			foreach (Fenrotor.Business.Fenrotor.SolmeTec.Category existingCategory in categoryController.GetAll(this.PortalId))
			{
				// Dictionary.Add throws if two stored categories share a CategoryKey; this runs
				// before the try, so that error carries no row number.
				CategoryKeyHash.Add(existingCategory.CategoryKey, existingCategory.CategoryID);
			}
			// All rows share one transaction, and Complete is reached only after the last row, so
			// an exception in any row leaves the scope uncompleted and work on enlisted
			// connections is rolled back.
			using (System.Transactions.TransactionScope tso = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
			{
				try
				{
					Fenrotor.Business.Fenrotor.SolmeTec.Category category;
					string action;
					string oldCategoryKey;
					Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult validationResult;
					foreach (System.Data.DataRow row in dt.Rows)
					{
						// Incremented before the blank check, so reported row numbers stay aligned
						// with dt even across skipped blank rows.
						rowNumber++;
						if (IsNonBlankRow(row))
						{
							category = null;
							// Lowercased so the action comparison ignores case; a value matching
							// none of the three branches skips the row.
							action = row[HiddenStrings.StringTable.GetString(416830)].ToString().ToLower();
							if (action == HiddenStrings.StringTable.GetString(416840))
							{
								category = new Fenrotor.Business.Fenrotor.SolmeTec.Category();
								category.CreateDate = System.DateTime.UtcNow;
							}
							else if (action == HiddenStrings.StringTable.GetString(416846))
							{
								// An update must name an existing category by numeric ID. A
								// non-numeric value makes int.Parse throw, a missing category
								// throws below, and both are reported with the row number.
								category = categoryController.GetCategory(int.Parse(row[HiddenStrings.StringTable.GetString(416852)].ToString()));
								if (category == null)
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(416876));
								}
							}
							else if (action == HiddenStrings.StringTable.GetString(416990))
							{
								// A delete of an ID that doesn't exist is silently ignored.
								// Removing the key from the map means later rows can no longer use
								// it as a parent key.
								category = categoryController.GetCategory(int.Parse(row[HiddenStrings.StringTable.GetString(416996)].ToString()));
								if (category != null)
								{
									categoryController.DeleteCategory(category);
									if (CategoryKeyHash.ContainsKey(category.CategoryKey))
									{
										CategoryKeyHash.Remove(category.CategoryKey);
									}
								}
								continue;
							}
							else { continue; }
							// Empty text leaves the rule null; anything else must be well-formed
							// XML, or XElement.Parse throws and the import stops at this row.
							category.AvailabilityRule = string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417020)].ToString()) ? null : System.Xml.Linq.XElement.Parse(row[HiddenStrings.StringTable.GetString(417056)].ToString());
							// Kept so that after an update the map entry can be moved from the old
							// key to the new one.
							oldCategoryKey = category.CategoryKey;
							// An empty key column gives the category a fresh GUID string, so the
							// category always gets a non-empty key.
							category.CategoryKey = string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417092)].ToString()) ? System.Guid.NewGuid().ToString() : row[HiddenStrings.StringTable.GetString(417118)].ToString();
							category.Description = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417144)].ToString());
							// int.Parse here and bool.Parse below have no empty fallback, so these
							// columns must be filled on every created or updated row.
							category.DisplayOrder = int.Parse(row[HiddenStrings.StringTable.GetString(417170)].ToString());
							category.DisplayTemplate = row[HiddenStrings.StringTable.GetString(417198)].ToString();
							category.Extension = string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417232)].ToString()) ? null : System.Xml.Linq.XElement.Parse(row[HiddenStrings.StringTable.GetString(417254)].ToString());
							category.MetaDescription = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417276)].ToString());
							category.MetaKeywords = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417310)].ToString());
							category.Name = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417338)].ToString());
							category.PageTitle = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417350)].ToString());
							// A numeric parent ID wins over a parent key. A key is resolved
							// through the map and must belong to a stored category or one inserted
							// by an earlier row, so parents must come before children. With both
							// empty the category gets no parent.
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417372)].ToString()))
							{
								category.ParentCategoryID = int.Parse(row[HiddenStrings.StringTable.GetString(417408)].ToString());
							}
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417444)].ToString()))
							{
								if (CategoryKeyHash.ContainsKey(row[HiddenStrings.StringTable.GetString(417482)].ToString()))
								{
									category.ParentCategoryID = CategoryKeyHash[row[HiddenStrings.StringTable.GetString(417520)].ToString()];
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(417558));
								}
							}
							else
							{
								category.ParentCategoryID = null;
							}
							category.PortalID = this.PortalId;
							category.Published = bool.Parse(row[HiddenStrings.StringTable.GetString(417614)].ToString());
							category.UpdateDate = System.DateTime.UtcNow;
							category.UrlName = Fenrotor.Data.Dnn.ContentLocale.SetValue(row[HiddenStrings.StringTable.GetString(417636)].ToString());
							// A non-null result means the entity failed validation; its message is
							// appended to the error.
							validationResult = categoryController.ValidateEntity(category, this.PortalId);
							if (validationResult != null)
							{
								throw new System.ArgumentException(HiddenStrings.StringTable.GetString(417654) + validationResult.LocalMessage);
							}
							// An ID of zero marks the entity created by this row; loaded entities
							// keep their stored ID and go to Update.
							if (category.CategoryID == 0)
							{
								categoryController.Insert(category);
								// The map entry uses the ID as it stands after Insert; when this
								// key column is empty no entry is added, so later rows can't find
								// the category by key.
								if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417694)].ToString()))
								{
									CategoryKeyHash[row[HiddenStrings.StringTable.GetString(417720)].ToString()] = category.CategoryID;
								}
							}
							else
							{
								categoryController.Update(category);
								// Only when the row's key differs from the stored one is the old
								// entry dropped and the new one added, so a re-keyed category is
								// found by its new key only.
								if (oldCategoryKey != row[HiddenStrings.StringTable.GetString(417746)].ToString())
								{
									if (oldCategoryKey != null)
									{
										if (CategoryKeyHash.ContainsKey(oldCategoryKey))
										{
											CategoryKeyHash.Remove(oldCategoryKey);
										}
									}
									if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(417772)].ToString()))
									{
										CategoryKeyHash[row[HiddenStrings.StringTable.GetString(417798)].ToString()] = category.CategoryID;
									}
								}
							}
						}
					}
					tso.Complete();
				}
				catch (System.Exception ex)
				{
					// The original exception is kept as InnerException, and its message is joined
					// to the row number where processing stopped.
					throw new System.ArgumentException(HiddenStrings.StringTable.GetString(417824) + rowNumber + HiddenStrings.StringTable.GetString(417968) + ex.Message, ex);
				}
			}
			// Reached only when every row succeeded, since each failure is rethrown above.
			categoryController.RemoveCache(this.PortalId);
			return rowNumber - 1;
		}
		/// <summary>
		/// Uses the same row protocol, transaction, error wrapping and returned count as
		/// ProcessCategoryRows, applied to product attributes.
		/// </summary>
		private int ProcessProductAttributeRows(System.Data.DataTable dt)
		{
			Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeController productAttributeController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeController();
			// Build hash of key to ProductID
			// This will speed up processing of ProductAttribute rows
			// Given how many products and variants there are, do in-memory hashing in advance
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.Product> productLookup = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController().GetActiveProducts(this.PortalId).ToLookup(product => product.ProductKey);
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> productVariantLookup = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController().GetActiveProductVariantsByPortal(this.PortalId).ToLookup(pv => pv.Sku);
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeDefinition> attributeDefinitionLookup = new Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeDefinitionController().GetProductAttributeDefinitions(this.PortalId).ToLookup(pad => Fenrotor.Data.Dnn.ContentLocale.GetValue(pad.Name));
			int rowNumber = 1;
			using (System.Transactions.TransactionScope tso = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
			{
				try
				{
					Fenrotor.Business.Fenrotor.SolmeTec.ProductAttribute productAttribute;
					string action;
					Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult validationResult;
					foreach (System.Data.DataRow row in dt.Rows)
					{
						rowNumber++;
						if (IsNonBlankRow(row))
						{
							productAttribute = null;
							action = row[HiddenStrings.StringTable.GetString(417976)].ToString().ToLower();
							if (action == HiddenStrings.StringTable.GetString(417986))
							{
								productAttribute = new Fenrotor.Business.Fenrotor.SolmeTec.ProductAttribute();
								productAttribute.CreateDate = System.DateTime.UtcNow;
							}
							else if (action == HiddenStrings.StringTable.GetString(417992))
							{
								productAttribute = productAttributeController.GetProductAttribute(int.Parse(row[HiddenStrings.StringTable.GetString(418004)].ToString()));
							}
							else if (action == HiddenStrings.StringTable.GetString(417998))
							{
								productAttribute = productAttributeController.GetProductAttribute(int.Parse(row[HiddenStrings.StringTable.GetString(418004)].ToString()));
								if (productAttribute != null)
								{
									productAttributeController.Delete(productAttribute);
								}
								continue;
							}
							else { continue; }
							// Each typed value is assigned only when its column has text, so on
							// update an empty column keeps the stored value and a new attribute
							// keeps the type default.
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418044)].ToString()))
							{
								productAttribute.BooleanValue = bool.Parse(row[HiddenStrings.StringTable.GetString(418072)].ToString());
							}
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418100)].ToString()))
							{
								// InvariantCulture makes "1.5" parse the same under any server
								// culture; the integer and boolean parses use their usual rules.
								productAttribute.DecimalValue = decimal.Parse(row[HiddenStrings.StringTable.GetString(418128)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
							}
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418156)].ToString()))
							{
								productAttribute.IntegerValue = int.Parse(row[HiddenStrings.StringTable.GetString(418184)].ToString());
							}
							// As with parent categories, an explicit ID takes precedence over a
							// name lookup. If both are empty the field is left as it was rather
							// than cleared.
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418212)].ToString()))
							{
								productAttribute.ProductAttributeDefinitionID = int.Parse(row[HiddenStrings.StringTable.GetString(418272)].ToString());
							}
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418332)].ToString()))
							{ //look up attribute definition id from hash
								// Contains is checked first because the lookup's indexer returns
								// an empty sequence for a missing key, and FirstOrDefault would
								// then give null.
								if (attributeDefinitionLookup.Contains(row[HiddenStrings.StringTable.GetString(418394)].ToString()))
								{
									productAttribute.ProductAttributeDefinitionID = attributeDefinitionLookup[row[HiddenStrings.StringTable.GetString(418456)].ToString()].FirstOrDefault().ProductAttributeDefinitionID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(418518));
								}
							}
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418610)].ToString()))
							{
								productAttribute.ProductID = int.Parse(row[HiddenStrings.StringTable.GetString(418632)].ToString());
							}
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418654)].ToString()))
							{ //look up product id from hash
								if (productLookup.Contains(row[HiddenStrings.StringTable.GetString(418678)].ToString()))
								{
									productAttribute.ProductID = productLookup[row[HiddenStrings.StringTable.GetString(418702)].ToString()].FirstOrDefault().ProductID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(418726));
								}
							}
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418780)].ToString()))
							{
								productAttribute.ProductVariantID = int.Parse(row[HiddenStrings.StringTable.GetString(418816)].ToString());
							}
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(418852)].ToString()))
							{ //look up product variant id from hash
								if (productVariantLookup.Contains(row[HiddenStrings.StringTable.GetString(418890)].ToString()))
								{
									productAttribute.ProductVariantID = productVariantLookup[row[HiddenStrings.StringTable.GetString(418928)].ToString()].FirstOrDefault().ProductVariantID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(418966));
								}
							}
							// Assigned unconditionally, so an empty column clears the stored
							// selection value on update.
							productAttribute.SelectionValue = row[HiddenStrings.StringTable.GetString(419034)].ToString();
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(419066)].ToString()))
							{
								// Passes the current StringValue along with the new text, unlike
								// the one-argument ContentLocale.SetValue calls used for
								// categories.
								productAttribute.StringValue = Fenrotor.Data.Dnn.ContentLocale.SetValue(productAttribute.StringValue, row[HiddenStrings.StringTable.GetString(419092)].ToString());
							}
							productAttribute.UpdateDate = System.DateTime.UtcNow;
							validationResult = productAttributeController.ValidateEntity(productAttribute, this.PortalId);
							if (validationResult != null)
							{
								throw new System.ArgumentException(HiddenStrings.StringTable.GetString(419118) + validationResult.LocalMessage);
							}
							// A ProductAttributeID of zero means the attribute was created by this
							// row; no key map needs updating afterwards.
							if (productAttribute.ProductAttributeID == 0)
							{
								productAttributeController.Insert(productAttribute);
							}
							else
							{
								productAttributeController.Update(productAttribute);
							}
						}
					}
					tso.Complete();
				}
				catch (System.Exception ex)
				{
					throw new System.ArgumentException(HiddenStrings.StringTable.GetString(419158) + rowNumber + HiddenStrings.StringTable.GetString(419302) + ex.Message, ex);
				}
			}
			// Cleared only after all rows succeeded, as any failure leaves through the rethrow
			// above.
			productAttributeController.RemoveCache(this.PortalId);
			return rowNumber - 1;
		}
	}
}
