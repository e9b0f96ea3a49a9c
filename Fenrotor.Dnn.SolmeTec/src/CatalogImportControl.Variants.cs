/*
 * Imports product variant options, variant groups and variant group options from DataTable rows,
 * with one method per entity type and each following the same path. Each method loads the portal's
 * related entities once into a lookup built by a key selector that is assigned on first use. It
 * then walks the rows inside one read-committed transaction, and a per-row action cell chooses
 * create, update, delete or skip. A link to a parent entity comes from an ID column or, failing
 * that, from a key column resolved through the lookup. Any failure rolls back the whole table and
 * is rethrown as an ArgumentException carrying the row number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Transactions;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Text;
using Fenrotor.Math.Units;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogImportControl : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Each row becomes a ProductVariantOption linking a variant to a group option, and each of
		/// the two links can be given by ID or by key.
		/// </summary>
		private int ImportProductVariantOptions(DataTable table)
		{
			Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionController optionController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionController();
			System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController().GetActiveProductVariantsByPortal(base.PortalId);
			// The selector is assigned on the first call and kept in the field, so later imports
			// reuse the same delegate.
			if (variantKeySelector == null)
			{
				variantKeySelector = GetVariantKey;
			}
			// The lookup is built once, before the loop, from active variants only, so a key
			// naming an inactive variant, or one saved after this point, is not found below.
			// Duplicate keys are allowed, and the first matching variant wins.
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variantsByKey = System.Linq.Enumerable.ToLookup<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant, string>(variants, variantKeySelector);
			// Group options are loaded for the whole portal with no active filter, unlike the
			// variants above.
			System.Linq.IQueryable<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption> groupOptions = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOptionController().GetProductVariantGroupOptionsByPortal(base.PortalId);
			if (groupOptionKeySelector == null)
			{
				groupOptionKeySelector = GetGroupOptionKey;
			}
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption> groupOptionsByKey = System.Linq.Enumerable.ToLookup<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption, string>(groupOptions, groupOptionKeySelector);
			// Starts at 1 and is incremented before each row is handled, so the first table row is
			// reported as row 2 in error messages.
			int rowNumber = 1;
			// One scope covers every row: if any row throws, Complete is never reached and
			// disposing the scope rolls back the rows this call already wrote.
			using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions()
			{
				IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
			}))
			{
				try
				{
					foreach (System.Data.DataRow row in table.Rows)
					{
						rowNumber++;
						if (IsNonBlankRow(row))
						{
							Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOption option = null;
							// The action cell is lowercased so that its case does not matter when
							// it is matched against the three action values.
							string action = row[HiddenStrings.StringTable.GetString(419310)].ToString().ToLower();
							if (action == HiddenStrings.StringTable.GetString(419320))
							{
								option = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOption();
								option.CreateDate = System.DateTime.UtcNow;
							}
							else if (action == HiddenStrings.StringTable.GetString(419326))
							{
								// Attempt to read ID if specified
								option = optionController.GetProductVariantOption(int.Parse(row[HiddenStrings.StringTable.GetString(419332)].ToString()));
								// An update needs an existing option. An empty or non-numeric ID
								// cell makes int.Parse throw, and an unknown ID ends here; both
								// fail the whole import.
								if (option == null)
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(419380));
								}
							}
							else if (action == HiddenStrings.StringTable.GetString(419518))
							{
								// Attempt to read ID if specified
								option = optionController.GetProductVariantOption(int.Parse(row[HiddenStrings.StringTable.GetString(419524)].ToString()));
								// Deleting an ID that no longer exists is ignored, and continue
								// skips the link fields, validation and save for this row.
								if (option != null)
								{
									optionController.Delete(option);
								}
								continue;
							}
							else
							{
								// Invalid action specified
								continue;
							}
							// Attempt to read ID of variant if specified
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(419572)].ToString()))
							{
								// A non-empty ID cell wins over the key cell. If both are empty,
								// the variant link is left as it was and ValidateEntity decides
								// whether that is acceptable.
								option.ProductVariantID = int.Parse(row[HiddenStrings.StringTable.GetString(419608)].ToString());
							}
							// Else, attempt to look up variant by key if specified
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(419644)].ToString()))
							{
								if (variantsByKey.Contains(row[HiddenStrings.StringTable.GetString(419682)].ToString()))
								{
									// Contains has already shown that the group for this key is
									// non-empty, so FirstOrDefault cannot return null here.
									option.ProductVariantID = variantsByKey[row[HiddenStrings.StringTable.GetString(419720)].ToString()].FirstOrDefault().ProductVariantID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(419758));
								}
							}
							// Attempt to read ID of option if specified
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(419826)].ToString()))
							{
								// The same rule as for the variant applies: the ID cell wins, the
								// key cell is the fallback, and an unknown key aborts the import.
								option.ProductVariantGroupOptionID = int.Parse(row[HiddenStrings.StringTable.GetString(419884)].ToString());
							}
							// Else, attempt to look up option by key if specified
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(419942)].ToString()))
							{
								if (groupOptionsByKey.Contains(row[HiddenStrings.StringTable.GetString(420002)].ToString()))
								{
									option.ProductVariantGroupOptionID = groupOptionsByKey[row[HiddenStrings.StringTable.GetString(420062)].ToString()].FirstOrDefault().ProductVariantGroupOptionID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420122));
								}
							}
							// UpdateDate is refreshed for every created or updated row, while
							// CreateDate is set only for new ones.
							option.UpdateDate = System.DateTime.UtcNow;
							// A null result means the entity passed; any other result aborts the
							// import with its message appended.
							Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult validationResult = optionController.ValidateEntity(option, base.PortalId);
							if (validationResult != null)
							{
								throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420212) + validationResult.LocalMessage);
							}
							// Insert or Update follows the ID, not the action: an object built by
							// the create branch is inserted while its ID is zero, and a loaded one
							// is updated.
							if (option.ProductVariantOptionID == 0)
							{
								optionController.Insert(option);
							}
							else
							{
								optionController.Update(option);
							}
						}
					}
					// Reached only when every row succeeded; it marks the transaction to commit
					// when the scope is disposed.
					scope.Complete();
				}
				catch (System.Exception ex)
				{
					// Any failure, including parse errors and the validation and lookup errors
					// above, is wrapped with the current row number. The throw happens inside the
					// using block, so the scope is disposed without being committed.
					throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420252) + rowNumber + HiddenStrings.StringTable.GetString(420396) + ex.Message, ex);
				}
			}
			// Subtracting the starting 1 gives the number of rows walked, whatever was skipped: a
			// table of 3 rows leaves rowNumber at 4 and returns 3.
			return rowNumber - 1;
		}
		/// <summary>
		/// The same row loop as the option import, here for variant groups. Each group's product
		/// link can be given by product ID or by product key.
		/// </summary>
		private int ImportProductVariantGroups(DataTable table)
		{
			Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupController groupController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupController();
			// Only active products enter the lookup, so a key naming an inactive product makes the
			// row fail below.
			System.Linq.IQueryable<Fenrotor.Business.Fenrotor.SolmeTec.Product> products = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController().GetActiveProducts(base.PortalId);
			if (groupProductKeySelector == null)
			{
				groupProductKeySelector = GetGroupProductKey;
			}
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.Product> productsByKey = System.Linq.Enumerable.ToLookup<Fenrotor.Business.Fenrotor.SolmeTec.Product, string>(products, groupProductKeySelector);
			int rowNumber = 1;
			using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions()
			{
				IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
			}))
			{
				try
				{
					foreach (System.Data.DataRow row in table.Rows)
					{
						rowNumber++;
						if (IsNonBlankRow(row))
						{
							Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroup group = null;
							string action = row[HiddenStrings.StringTable.GetString(420404)].ToString().ToLower();
							if (action == HiddenStrings.StringTable.GetString(420414))
							{
								group = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroup();
								group.CreateDate = System.DateTime.UtcNow;
							}
							else if (action == HiddenStrings.StringTable.GetString(420420))
							{
								// Attempt to read ID if specified
								group = groupController.GetProductVariantGroup(int.Parse(row[HiddenStrings.StringTable.GetString(420426)].ToString()));
								if (group == null)
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420472));
								}
							}
							else if (action == HiddenStrings.StringTable.GetString(420608))
							{
								// Attempt to read ID if specified
								group = groupController.GetProductVariantGroup(int.Parse(row[HiddenStrings.StringTable.GetString(420614)].ToString()));
								if (group != null)
								{
									groupController.Delete(group);
								}
								continue;
							}
							else
							{
								// Invalid action specified
								continue;
							}
							// DisplayOrder and FieldType are required numeric cells: an empty or
							// non-numeric value makes int.Parse throw and fails the import.
							group.DisplayOrder = int.Parse(row[HiddenStrings.StringTable.GetString(420660)].ToString());
							// Enum.ToObject does not check that the number is a defined member,
							// and the cast back to int keeps the parsed value, so 7 is stored as 7
							// either way.
							group.FieldType = (int)System.Enum.ToObject(typeof(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupFieldType), int.Parse(row[HiddenStrings.StringTable.GetString(420688)].ToString()));
							// SetValue gets the current localized text as well as the cell text,
							// and its result replaces the property; Name is handled the same way
							// on the next line.
							group.HelpText = Fenrotor.Data.Dnn.ContentLocale.SetValue(group.HelpText, row[HiddenStrings.StringTable.GetString(420710)].ToString());
							group.Name = Fenrotor.Data.Dnn.ContentLocale.SetValue(group.Name, row[HiddenStrings.StringTable.GetString(420730)].ToString());
							// Attempt to read ID of product if specified
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(420742)].ToString()))
							{
								// A non-empty product ID cell wins over the key cell. If both are
								// empty, ProductID keeps its current value.
								group.ProductID = int.Parse(row[HiddenStrings.StringTable.GetString(420764)].ToString());
							}
							// Else, attempt to look up product by key if specified
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(420786)].ToString()))
							{
								if (productsByKey.Contains(row[HiddenStrings.StringTable.GetString(420810)].ToString()))
								{
									group.ProductID = productsByKey[row[HiddenStrings.StringTable.GetString(420834)].ToString()].FirstOrDefault().ProductID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420858));
								}
							}
							// The key is copied as given, even when empty; ValidateEntity is the
							// only check applied to it.
							group.ProductVariantGroupKey = row[HiddenStrings.StringTable.GetString(420912)].ToString();
							group.UpdateDate = System.DateTime.UtcNow;
							Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult validationResult = groupController.ValidateEntity(group, base.PortalId);
							if (validationResult != null)
							{
								throw new System.ArgumentException(HiddenStrings.StringTable.GetString(420960) + validationResult.LocalMessage);
							}
							// As in the option import, a zero ID selects Insert and any other ID
							// selects Update, whatever the action was.
							if (group.ProductVariantGroupID == 0)
							{
								groupController.Insert(group);
							}
							else
							{
								groupController.Update(group);
							}
						}
					}
					scope.Complete();
				}
				catch (System.Exception ex)
				{
					throw new System.ArgumentException(HiddenStrings.StringTable.GetString(421000) + rowNumber + HiddenStrings.StringTable.GetString(421144) + ex.Message, ex);
				}
			}
			return rowNumber - 1;
		}
		/// <summary>
		/// The same row loop again, for the options that belong to a variant group. The parent
		/// group can be named by ID or by key.
		/// </summary>
		private int ImportProductVariantGroupOptions(DataTable table)
		{
			Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOptionController groupOptionController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOptionController();
			// Groups are loaded for the portal with no active filter and before the loop, so a
			// group saved after the lookup is built cannot be found by key here.
			System.Linq.IQueryable<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroup> groups = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupController().GetProductVariantGroupsByPortal(base.PortalId);
			if (groupKeySelector == null)
			{
				groupKeySelector = GetGroupKey;
			}
			System.Linq.ILookup<string, Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroup> groupsByKey = System.Linq.Enumerable.ToLookup<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroup, string>(groups, groupKeySelector);
			int rowNumber = 1;
			using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions()
			{
				IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
			}))
			{
				try
				{
					foreach (System.Data.DataRow row in table.Rows)
					{
						// The row counter moves before the blank check, so blank rows still count
						// toward the row numbers in messages and toward the returned total.
						rowNumber++;
						if (IsNonBlankRow(row))
						{
							Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption groupOption = null;
							string action = row[HiddenStrings.StringTable.GetString(421152)].ToString().ToLower();
							if (action == HiddenStrings.StringTable.GetString(421162))
							{
								groupOption = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption();
								groupOption.CreateDate = System.DateTime.UtcNow;
							}
							else if (action == HiddenStrings.StringTable.GetString(421168))
							{
								// Attempt to read ID if specified
								groupOption = groupOptionController.GetProductVariantGroupOption(int.Parse(row[HiddenStrings.StringTable.GetString(421174)].ToString()));
								if (groupOption == null)
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(421232));
								}
							}
							else if (action == HiddenStrings.StringTable.GetString(421380))
							{
								// Attempt to read ID if specified
								groupOption = groupOptionController.GetProductVariantGroupOption(int.Parse(row[HiddenStrings.StringTable.GetString(421386)].ToString()));
								if (groupOption != null)
								{
									// Deletion here goes through DeleteProductVariantGroupOption;
									// as in the other imports, an ID that is not found is ignored.
									groupOptionController.DeleteProductVariantGroupOption(groupOption);
								}
								continue;
							}
							else
							{
								// Invalid action specified
								continue;
							}
							// DisplayOrder is required: an empty cell makes int.Parse throw and
							// rolls back the whole table.
							groupOption.DisplayOrder = int.Parse(row[HiddenStrings.StringTable.GetString(421444)].ToString());
							groupOption.Name = Fenrotor.Data.Dnn.ContentLocale.SetValue(groupOption.Name, row[HiddenStrings.StringTable.GetString(421472)].ToString());
							// Attempt to read ID of variant group if specified
							if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(421484)].ToString()))
							{
								groupOption.ProductVariantGroupID = int.Parse(row[HiddenStrings.StringTable.GetString(421530)].ToString());
							}
							// Else, attempt to look up variant group by key if specified
							else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(421576)].ToString()))
							{
								if (groupsByKey.Contains(row[HiddenStrings.StringTable.GetString(421624)].ToString()))
								{
									// Contains guarantees at least one group for the key, so the
									// first group in load order supplies the ID.
									groupOption.ProductVariantGroupID = groupsByKey[row[HiddenStrings.StringTable.GetString(421672)].ToString()].FirstOrDefault().ProductVariantGroupID;
								}
								else
								{
									throw new System.ArgumentException(HiddenStrings.StringTable.GetString(421720));
								}
							}
							// The option key is copied as given, even when empty, before
							// validation runs.
							groupOption.ProductVariantGroupOptionKey = row[HiddenStrings.StringTable.GetString(421798)].ToString();
							groupOption.UpdateDate = System.DateTime.UtcNow;
							Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult validationResult = groupOptionController.ValidateEntity(groupOption, base.PortalId);
							if (validationResult != null)
							{
								throw new System.ArgumentException(HiddenStrings.StringTable.GetString(421858) + validationResult.LocalMessage);
							}
							if (groupOption.ProductVariantGroupOptionID == 0)
							{
								groupOptionController.Insert(groupOption);
							}
							else
							{
								groupOptionController.Update(groupOption);
							}
						}
					}
					// Commits only when all rows were processed without an exception.
					scope.Complete();
				}
				catch (System.Exception ex)
				{
					throw new System.ArgumentException(HiddenStrings.StringTable.GetString(421898) + rowNumber + HiddenStrings.StringTable.GetString(422042) + ex.Message, ex);
				}
			}
			// Returns the count of table rows walked, the same arithmetic as in the other two
			// imports.
			return rowNumber - 1;
		}
	}
}
