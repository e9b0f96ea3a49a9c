/*
 * Imports product inventory records from a DataTable, using an ImportMap to turn logical field
 * names into column names and to supply default values. Each row is inserted, updated or deleted
 * according to its action type. Variants and warehouses can be given by ID or by key, and keys are
 * resolved through lookups built once per call for the current portal. All writes share one
 * ReadCommitted transaction scope, so any exception rolls back the whole import and is rethrown
 * with the row number. The cache is cleared only when the import succeeds.
 */
using System;
using System.Data;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
	public partial class ImportController
	{
		/// <summary>
		/// The return value is row - 1, which counts every data row visited, including skipped
		/// ones. For example, a table with three rows of which two are skipped still returns 3.
		/// </summary>
		public int ImportProductInventory(DataTable dt, ImportMap map)
		{
			var ctrl = new ProductInventoryController();
			// A lookup allows duplicate keys, and later reads take the first variant that has a
			// given key.
			var pvLkup = new ProductVariantController().GetActiveProductVariantsByPortal(StorefrontContext.Current.PortalSettings.PortalId).ToLookup(pv => pv.ProductVariantKey);
			var whLkup = new WarehouseController().GetWarehouses(StorefrontContext.Current.PortalSettings.PortalId).ToLookup(w => w.WarehouseKey);
			// Row starts at 1, so the first data row is reported as row 2 in error messages.
			var row = 1;
			
			// A row names its variant by ID or by key, in the mapped columns.
			bool hasPVID(DataRow r) => new[] { "ProductVariantID", "ProductVariantKey" }.Any(f => r.Table.Columns.Contains(map.ColumnName(f)) && !string.IsNullOrEmpty(r[map.ColumnName(f)].ToString()));

			// If Complete is not reached, disposing the scope rolls back every insert, update and
			// delete made so far.
			using (var ts = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
			{
				try
				{
					// The column is added so that IDs generated by inserts can be written back
					// into the caller's table.
					if (!dt.Columns.Contains(map.ColumnName("ProductInventoryID"))) { dt.Columns.Add(map.ColumnName("ProductInventoryID")); }

					foreach (DataRow dr in dt.Rows)
					{
						// The counter is incremented before the skip check, so skipped rows are
						// still counted and errors name the right row.
						row++;
						/* A valid row must have either PVID or PVKey */
						if (!hasPVID(dr)) { continue; }
						
						ProductInventory entity = null;
						// Only the column value is lower-cased; the default is compared as given,
						// so it must already be lower-case to match.
						string ActionType = dt.Columns.Contains(map.ColumnName("ActionType")) ? dr[map.ColumnName("ActionType")].ToString().ToLower() : map.Default("ActionType");
						if (ActionType == "insert") {
							entity = new ProductInventory();
							entity.CreateDate = DateTime.UtcNow;
						} else if (ActionType == "update") {
							// Update needs an existing record: an unknown ID skips the row
							// silently, while an empty or non-numeric ID makes int.Parse throw and
							// aborts the import.
							entity = ctrl.GetProductInventory(int.Parse(dr[map.ColumnName("ProductInventoryID")].ToString()));
							if (entity == null) { continue; }
						} else if (ActionType == "delete") {
							entity = ctrl.GetProductInventory(int.Parse(dr[map.ColumnName("ProductInventoryID")].ToString()));
							if (entity == null) { continue; }
							// Delete bypasses field mapping and validation entirely.
							ctrl.Delete(entity);
							continue;
						} else {
							// Any other action value skips the row without error.
							continue;
						}
						
						/* If Values exist in the input data table, use them, otherwise use defaults */
						if (dt.Columns.Contains(map.ColumnName("Inventory")))
						{
							// When the column exists, an empty cell sets null even on update; when
							// it is absent, an update keeps the stored value and only an insert
							// takes the default.
							entity.Inventory = string.IsNullOrEmpty(dr[map.ColumnName("Inventory")].ToString()) ? null : (int?)int.Parse(dr[map.ColumnName("Inventory")].ToString());
						}
						else if (ActionType == "insert")
						{
							entity.Inventory = string.IsNullOrEmpty(map.Default("Inventory")) ? null : (int?)int.Parse(map.Default("Inventory"));
						}

						if (dt.Columns.Contains(map.ColumnName("MaxInventory")))
						{
							entity.MaxInventory = string.IsNullOrEmpty(dr[map.ColumnName("MaxInventory")].ToString()) ? null : (int?)int.Parse(dr[map.ColumnName("MaxInventory")].ToString());
						}
						else if (ActionType == "insert")
						{
							entity.MaxInventory = string.IsNullOrEmpty(map.Default("MaxInventory")) ? null : (int?)int.Parse(map.Default("MaxInventory"));
						}

						if (dt.Columns.Contains(map.ColumnName("MinInventory")))
						{
							entity.MinInventory = string.IsNullOrEmpty(dr[map.ColumnName("MinInventory")].ToString()) ? null : (int?)int.Parse(dr[map.ColumnName("MinInventory")].ToString());
						}
						else if (ActionType == "insert")
						{
							entity.MinInventory = string.IsNullOrEmpty(map.Default("MinInventory")) ? null : (int?)int.Parse(map.Default("MinInventory"));
						}

						/* Set the variant, if values exist in the input data table */
						if (dt.Columns.Contains(map.ColumnName("ProductVariantID"))
							|| dt.Columns.Contains(map.ColumnName("ProductVariantKey")))
						{
							// If both cells hold values, the ID wins over the key. If both cells
							// are empty, the variant is left unchanged.
							if (dt.Columns.Contains(map.ColumnName("ProductVariantID"))
								&& !string.IsNullOrEmpty(dr[map.ColumnName("ProductVariantID")].ToString()))
							{
								entity.ProductVariantID = int.Parse(dr[map.ColumnName("ProductVariantID")].ToString());
							}
							else if (dt.Columns.Contains(map.ColumnName("ProductVariantKey"))
								&& !string.IsNullOrEmpty(dr[map.ColumnName("ProductVariantKey")].ToString()))
							{
								if(pvLkup.Contains(dr[map.ColumnName("ProductVariantKey")].ToString()))
								{
									entity.ProductVariantID = pvLkup[dr[map.ColumnName("ProductVariantKey")].ToString()].FirstOrDefault().ProductVariantID;
								}
								else
								{
									// An unknown key throws, which rolls back the entire import
									// rather than skipping the row.
									throw new ArgumentException("The ProductVariantKey value did not correspond to an existing ProductVariantKey value in the database.");
								}
							}
						}
						else if (ActionType == "insert")
						{
							// Defaults are used only on insert and only when neither variant
							// column exists in the table.
							if (!string.IsNullOrEmpty(map.Default("ProductVariantID")))
							{
								entity.ProductVariantID = int.Parse(map.Default("ProductVariantID"));
							}
							else if (!string.IsNullOrEmpty(map.Default("ProductVariantKey")))
							{
								if(pvLkup.Contains(map.Default("ProductVariantKey")))
								{
									entity.ProductVariantID = pvLkup[map.Default("ProductVariantKey")].FirstOrDefault().ProductVariantID;
								}
								else
								{
									throw new ArgumentException("The default ProductVariantKey value did not correspond to an existing ProductVariantKey value in the database.");
								}
							}
						}

						/* Set the warehouse, if values exist in the input data table */
						if (dt.Columns.Contains(map.ColumnName("WarehouseID"))
							|| dt.Columns.Contains(map.ColumnName("WarehouseKey")))
						{
							// The same rules as for the variant apply: the ID is preferred, the
							// key is resolved by lookup, and empty cells leave the warehouse
							// unchanged.
							if (dt.Columns.Contains(map.ColumnName("WarehouseID"))
								&& !string.IsNullOrEmpty(dr[map.ColumnName("WarehouseID")].ToString()))
							{
								entity.WarehouseID = int.Parse(dr[map.ColumnName("WarehouseID")].ToString());
							}
							else if (dt.Columns.Contains(map.ColumnName("WarehouseKey"))
								&& !string.IsNullOrEmpty(dr[map.ColumnName("WarehouseKey")].ToString()))
							{
								if(whLkup.Contains(dr[map.ColumnName("WarehouseKey")].ToString()))
								{
									entity.WarehouseID = whLkup[dr[map.ColumnName("WarehouseKey")].ToString()].FirstOrDefault().WarehouseID;
								}
								else
								{
									throw new ArgumentException("The WarehouseKey value did not correspond to an existing WarehouseKey value in the database.");
								}
							}
						}
						else if (ActionType == "insert")
						{
							if (!string.IsNullOrEmpty(map.Default("WarehouseID")))
							{
								entity.WarehouseID = int.Parse(map.Default("WarehouseID"));
							}
							else if (!string.IsNullOrEmpty(map.Default("WarehouseKey")))
							{
								if(whLkup.Contains(map.Default("WarehouseKey")))
								{
									entity.WarehouseID = whLkup[map.Default("WarehouseKey")].FirstOrDefault().WarehouseID;
								}
								else
								{
									throw new ArgumentException("The default WarehouseKey value did not correspond to an existing WarehouseKey value in the database.");
								}
							}
						}

						entity.UpdateDate = DateTime.UtcNow;

						/* Validate the entity */
						ValidationResult result = ctrl.ValidateEntity(entity, StorefrontContext.Current.PortalSettings.PortalId);
						// A non-null result means validation failed, and its message is passed on
						// in the exception.
						if (result != null)
						{
							throw new ArgumentException("An exception was thrown while validating the data before insert.  " + result.Message);
						}

						/* Insert or update the entity */
						if (entity.ProductInventoryID == 0)
						{
							ctrl.Insert(entity);
							// Writes the generated ID back into the row, so the caller can see
							// which record each row created.
							dr[map.ColumnName("ProductInventoryID")] = entity.ProductInventoryID;
						}
						else
						{
							ctrl.Update(entity);
						}
					}
					// The transaction is committed only after every row has been processed.
					ts.Complete();
				}
				catch (Exception ex)
				{
					/* Something went wrong.  The transaction will be rolled back. */
					throw new ArgumentException("An unhandled error occurred while executing the import process; the import was aborted in row " + (row).ToString() + ".  An exception was thrown:  " + ex.Message, ex);
				}
			}
			// This runs after the scope is disposed, so it is reached only when no exception
			// escaped.
			ctrl.ClearCache(StorefrontContext.Current.PortalSettings.PortalId);
			return row - 1;
		}
	}
}
