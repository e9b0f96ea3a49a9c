/*
 * Imports warehouse, distributor and manufacturer records into the current portal from the rows of
 * a DataTable. Each import method walks the rows inside one ReadCommitted transaction scope. A
 * "Crude" column picks create, update, delete or skip for each row; the method then copies columns
 * onto the entity, validates it through its controller and inserts or updates it. Any exception in
 * the loop is rethrown as an ArgumentException carrying the row's line number, and because
 * Complete is never reached the whole batch rolls back. Only after a successful scope is the
 * portal's cache cleared and the row count returned; warehouses are further limited to the current
 * Seller when one is set.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using System.Transactions;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogImportControl
    {
        /// <summary>
        /// Ownership test used by both the update and delete paths: the warehouse must be in this
        /// portal and, when a Seller is set, belong to that seller; with no Seller, any warehouse
        /// of the portal qualifies.
        /// </summary>
        private bool IsOwnWarehouse(Warehouse warehouse)
        {
            return warehouse.PortalID == PortalId && (Seller == null || warehouse.SellerID == Seller.SellerID);
        }

        private int ImportWarehouseData(DataTable dataTable)
        {
            WarehouseController controller = new WarehouseController();
            int recordCount = 1; // 0 means the header
            // Required joins an ambient transaction if one exists; all rows commit together or
            // none do, since disposing the scope without Complete rolls it back.
            using (var ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        recordCount++;
                        // Rows that IsRowNotEmpty rejects still advance recordCount, so later line
                        // numbers stay aligned, but nothing is written for them.
                        if (IsRowNotEmpty(row))
                        {
                            Warehouse warehouse = null;
                            // The flag is lower-cased, so "Create" and "CREATE" both match; any
                            // other value, including empty, falls through to the final else and
                            // the row is silently skipped.
                            string crudeFlag = row["Crude"].ToString().ToLower();
                            if (crudeFlag == "create")
                            {
                                warehouse = new Warehouse();
                                warehouse.CreateDate = DateTime.UtcNow;
                            }
                            else if (crudeFlag == "update")
                            {
                                // int.Parse throws on an empty or non-numeric WarehouseID, and the
                                // catch below reports it with the line number; a warehouse of
                                // another portal or seller is treated as not found.
                                warehouse = controller.GetWarehouse(int.Parse(row["WarehouseID"].ToString()));
                                if (warehouse == null || !IsOwnWarehouse(warehouse))
                                {
                                    throw new ArgumentException("No warehouse was found with the WarehouseID.");
                                }
                            }
                            else if (crudeFlag == "delete")
                            {
                                // Unlike update, deleting a missing or foreign warehouse is not an
                                // error: the row is simply skipped, and continue bypasses field
                                // mapping and validation.
                                warehouse = controller.GetWarehouse(int.Parse(row["WarehouseID"].ToString()));
                                if (warehouse != null && IsOwnWarehouse(warehouse))
                                {
                                    controller.DeleteWarehouse(warehouse);
                                }
                                continue;
                            }
                            else
                            {
                                continue;
                            }

                            // These assignments run for both create and update, so on update every
                            // listed column overwrites the stored value, blanks included; Deleted
                            // is reset to false on each save.
                            warehouse.City = row["City"].ToString();
                            warehouse.CountryCode = row["CountryCode"].ToString();
                            warehouse.Deleted = false;
                            // Description and Name are passed through ContentLocale.SetValue
                            // together with their current values, while the plain text columns are
                            // replaced outright.
                            warehouse.Description = ContentLocale.SetValue(warehouse.Description, row["Description"].ToString());
                            warehouse.Email = row["Email"].ToString();
                            warehouse.Name = ContentLocale.SetValue(warehouse.Name, row["Name"].ToString());
                            warehouse.Phone = row["Phone"].ToString();
                            // PortalID is forced to the current portal regardless of the row, so
                            // an import can never move a record into another portal.
                            warehouse.PortalID = PortalId;
                            warehouse.PostalCode = row["PostalCode"].ToString();

                            // Set seller ID
                            if (Seller != null)
                            {
                                warehouse.SellerID = Seller.SellerID;
                            }
                            // In a multi-seller setting Admin can specify the seller for warehouses.
                            else
                            {
                                // With no Seller, an empty SellerID leaves the warehouse
                                // unassigned (null) and a non-numeric one throws; when a Seller is
                                // set, the SellerID column is ignored.
                                warehouse.SellerID = string.IsNullOrEmpty(row["SellerID"].ToString()) ? (int?)null : int.Parse(row["SellerID"].ToString());
                            }

                            warehouse.Street = row["Street"].ToString();
                            warehouse.SubdivisionCode = row["SubdivisionCode"].ToString();
                            warehouse.UpdateDate = DateTime.UtcNow;
                            warehouse.WarehouseKey = row["WarehouseKey"].ToString();

                            // Validate
                            var result = controller.ValidateEntity(warehouse, PortalId);
                            // A non-null result means validation failed; throwing here aborts the
                            // whole import rather than skipping the row.
                            if (result != null)
                            {
                                throw new ArgumentException("Validation failed for the warehouse record. " + result.LocalMessage);
                            }

                            // Import
                            if (warehouse.WarehouseID == 0)
                            {
                                // The create branch builds entities with WarehouseID 0, which are
                                // inserted; records loaded by the update branch carry their stored
                                // id and are updated.
                                controller.Insert(warehouse);
                            }
                            else
                            {
                                controller.Update(warehouse);
                            }
                        }
                    }
                    // Reached only after every row succeeds; an exception before this point leaves
                    // the scope uncommitted.
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Validation failed for the warehouse record at line " + recordCount + 
                        ". Rolling back the transaction. " + ex.Message, ex); 
                }
            }
            // Runs only when the scope was disposed without an exception, so a failed import
            // leaves the cache untouched.
            controller.RemoveCache(PortalId);
            // Returns the number of rows walked, including empty and skipped ones: five rows take
            // recordCount from 1 to 6, giving 5.
            return recordCount - 1;
        }

        /// <summary>
        /// Same flow as the warehouse import, but ownership is checked against the portal only,
        /// with no seller test.
        /// </summary>
        private int ImportDistributorData(DataTable dataTable)
        {
            DistributorController controller = new DistributorController();
            int recordCount = 1; // 0 means the header
            using (var ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        recordCount++;
                        if (IsRowNotEmpty(row))
                        {
                            Distributor distributor = null;
                            string crudeFlag = row["Crude"].ToString().ToLower();
                            if (crudeFlag == "create")
                            {
                                distributor = new Distributor();
                                distributor.CreateDate = DateTime.UtcNow;
                            }
                            else if (crudeFlag == "update")
                            {
                                distributor = controller.GetDistributor(int.Parse(row["DistributorID"].ToString()));
                                // Another portal's distributor is reported as not found, the same
                                // as a missing one.
                                if (distributor == null || distributor.PortalID != PortalId)
                                {
                                    throw new ArgumentException("No distributor was found with the DistributorID.");
                                }
                            }
                            else if (crudeFlag == "delete")
                            {
                                distributor = controller.GetDistributor(int.Parse(row["DistributorID"].ToString()));
                                if (distributor != null && distributor.PortalID == PortalId)
                                {
                                    controller.DeleteDistributor(distributor);
                                }
                                continue;
                            }
                            else
                            {
                                continue;
                            }

                            distributor.Description = ContentLocale.SetValue(distributor.Description, row["Description"].ToString());
                            // DisplayOrder is required: an empty or non-numeric cell makes
                            // int.Parse throw and rolls back the batch.
                            distributor.DisplayOrder = int.Parse(row["DisplayOrder"].ToString());
                            distributor.DisplayTemplate = row["DisplayTemplate"].ToString();
                            // An empty DistributorKey gets a new GUID, so updating with a blank
                            // key replaces the stored key with a fresh one.
                            distributor.DistributorKey = String.IsNullOrEmpty(row["DistributorKey"].ToString()) ? Guid.NewGuid().ToString() : row["DistributorKey"].ToString();
                            distributor.Email = row["Email"].ToString();
                            // Extension must be well-formed XML or XElement.Parse throws; an empty
                            // cell clears any existing extension to null.
                            distributor.Extension = String.IsNullOrEmpty(row["Extension"].ToString()) ? null : XElement.Parse(row["Extension"].ToString());
                            distributor.MetaDescription = ContentLocale.SetValue(distributor.MetaDescription, row["MetaDescription"].ToString());
                            distributor.MetaKeywords = ContentLocale.SetValue(distributor.MetaKeywords, row["MetaKeywords"].ToString());
                            distributor.Name = ContentLocale.SetValue(distributor.Name, row["Name"].ToString());
                            distributor.PageTitle = ContentLocale.SetValue(distributor.PageTitle, row["PageTitle"].ToString());
                            distributor.Phone = row["Phone"].ToString();
                            distributor.PortalID = PortalId;
                            // bool.Parse accepts "true" or "false" in any case with surrounding
                            // whitespace; values such as "1", "yes" or empty throw.
                            distributor.Published = bool.Parse(row["Published"].ToString());
                            distributor.UpdateDate = DateTime.UtcNow;

                            // Validate
                            var result = controller.ValidateEntity(distributor, PortalId);
                            if (result != null)
                            {
                                throw new ArgumentException("Validation failed for the distributor record. " + result.LocalMessage);
                            }

                            // Import
                            if (distributor.DistributorID == 0)
                            {
                                controller.Insert(distributor);
                            }
                            else
                            {
                                controller.Update(distributor);
                            }
                        }
                    }
                    // Committing only here keeps distributor rows all-or-nothing, the same as the
                    // warehouse import.
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Validation failed for the distributor record at line " + recordCount +
                        ". Rolling back the transaction. " + ex.Message, ex);
                }
            }
            // Cleared only after a committed import, so readers of the cache see the new
            // distributors.
            controller.RemoveCache(PortalId);
            return recordCount - 1;
        }

        /// <summary>
        /// Mirrors the distributor import field for field, with ManufacturerID and ManufacturerKey
        /// in place of the distributor columns.
        /// </summary>
        private int ImportManufacturerData(DataTable dataTable)
        {
            ManufacturerController controller = new ManufacturerController();
            int recordCount = 1; // 0 means the header
            using (var ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        recordCount++;
                        if (IsRowNotEmpty(row))
                        {
                            Manufacturer manufacturer = null;
                            string crudeFlag = row["Crude"].ToString().ToLower();
                            if (crudeFlag == "create")
                            {
                                manufacturer = new Manufacturer();
                                manufacturer.CreateDate = DateTime.UtcNow;
                            }
                            else if (crudeFlag == "update")
                            {
                                manufacturer = controller.GetManufacturer(int.Parse(row["ManufacturerID"].ToString()));
                                // A manufacturer from another portal counts as missing, so update
                                // fails and the batch rolls back.
                                if (manufacturer == null || manufacturer.PortalID != PortalId)
                                {
                                    throw new ArgumentException("No manufacturer was found with the ManufacturerID.");
                                }
                            }
                            else if (crudeFlag == "delete")
                            {
                                manufacturer = controller.GetManufacturer(int.Parse(row["ManufacturerID"].ToString()));
                                // Deleting a missing or foreign manufacturer is skipped silently
                                // instead of failing.
                                if (manufacturer != null && manufacturer.PortalID == PortalId)
                                {
                                    controller.DeleteManufacturer(manufacturer);
                                }
                                continue;
                            }
                            else
                            {
                                continue;
                            }

                            manufacturer.Description = ContentLocale.SetValue(manufacturer.Description, row["Description"].ToString());
                            manufacturer.DisplayOrder = int.Parse(row["DisplayOrder"].ToString());
                            manufacturer.DisplayTemplate = row["DisplayTemplate"].ToString();
                            manufacturer.Email = row["Email"].ToString();
                            manufacturer.Extension = String.IsNullOrEmpty(row["Extension"].ToString()) ? null : XElement.Parse(row["Extension"].ToString());
                            // A blank ManufacturerKey is replaced by a new GUID, including on
                            // update, which overwrites the stored key.
                            manufacturer.ManufacturerKey = String.IsNullOrEmpty(row["ManufacturerKey"].ToString()) ? Guid.NewGuid().ToString() : row["ManufacturerKey"].ToString();
                            manufacturer.MetaDescription = ContentLocale.SetValue(manufacturer.MetaDescription, row["MetaDescription"].ToString());
                            manufacturer.MetaKeywords = ContentLocale.SetValue(manufacturer.MetaKeywords, row["MetaKeywords"].ToString());
                            manufacturer.Name = ContentLocale.SetValue(manufacturer.Name, row["Name"].ToString());
                            manufacturer.PageTitle = ContentLocale.SetValue(manufacturer.PageTitle, row["PageTitle"].ToString());
                            manufacturer.Phone = row["Phone"].ToString();
                            manufacturer.PortalID = PortalId;
                            // Published must parse as a boolean; anything else throws and is
                            // reported with the current line number.
                            manufacturer.Published = bool.Parse(row["Published"].ToString());
                            manufacturer.UpdateDate = DateTime.UtcNow;

                            // Validate
                            var result = controller.ValidateEntity(manufacturer, PortalId);
                            if (result != null)
                            {
                                throw new ArgumentException("Validation failed for the manufacturer record. " + result.LocalMessage);
                            }

                            // Import
                            if (manufacturer.ManufacturerID == 0)
                            {
                                controller.Insert(manufacturer);
                            }
                            else
                            {
                                controller.Update(manufacturer);
                            }
                        }
                    }
                    // Any exception before this line skips the commit and rolls back every
                    // manufacturer change in the batch.
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Validation failed for the manufacturer record at line " + recordCount +
                        ". Rolling back the transaction. " + ex.Message, ex);
                }
            }
            controller.RemoveCache(PortalId);
            // The count includes the rows that were skipped or empty, as in the other two imports.
            return recordCount - 1;
        }
    }
}
