/*
 * Imports three kinds of catalog link records from DataTables laid out like spreadsheets: product
 * parts, required products and product-to-category assignments. Each row is inserted or deleted
 * according to its operation column. Each method first loads lookups of existing portal records,
 * so that text keys in a row can be turned into numeric IDs. It then walks the rows inside one
 * ReadCommitted TransactionScope, builds and validates an entity, and saves it. The first failing
 * row stops the loop, leaves the scope uncompleted, and is rethrown as an ArgumentException that
 * carries its row number; each method returns the number of rows it walked.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using IsolationLevel = System.Transactions.IsolationLevel;
using ProductCategoryController = Fenrotor.Business.Fenrotor.SolmeTec.ProductCategoryController;
using ProductController = Fenrotor.Business.Fenrotor.SolmeTec.ProductController;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>CatalogImportControl class</summary>
    public partial class CatalogImportControl : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Imports product-part rows. On insert rows, the DefaultQuantity, DisplayOrder, Selected,
        /// ShowPrice and ShowQuantity cells must parse, because one parse failure anywhere aborts
        /// the whole import and nothing from it is committed.
        /// </summary>
        private int ImportProductPart(DataTable dataTable)
        {
            // Starts at 1 and is incremented at the top of the loop, so the first data row reports
            // as 2, matching a sheet whose row 1 is the header; error messages use this number.
            var rowNumber = 1;

            // Both lookups are built once, before the transaction opens, so each row's key
            // resolves in memory without a query, and they reflect the portal's data as it was at
            // that moment.
            var productComponentController = new ProductComponentController();
            // note: cache with key as key
            var productComponentsLookup = productComponentController.GetProductComponents(PortalId).ToLookup(pc => pc.ProductComponentKey);
            // note: cache with sku as key
            var productVariantsLookup = new ProductVariantController().GetActiveProductVariantsByPortal(PortalId).ToLookup(pv => pv.SKU);

            var productPartController = new ProductPartController();

            // insert or update each row
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                // Any exception from a row, parse errors included, is caught below before Complete
                // is reached, so disposing the scope rolls back the work enlisted in it.
                try
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        // Incremented before the blank-row check, so blank rows that are skipped
                        // still advance both the reported row number and the returned count.
                        rowNumber++;
                        if (RowHasValues(dataRow))
                        {
                            ProductPart productPart = null;
                            // The cell is lowercased before matching, so only lowercase Xls.Insert
                            // or Xls.Delete values can match; any other text, an empty cell
                            // included, falls to default and the row is ignored.
                            var operation = dataRow[Xls.Operation].ToString().ToLower();
                            switch (operation)
                            {
                                case Xls.Insert:
                                    // Only insert rows go on past the switch to the field mapping;
                                    // the new entity starts not deleted and stamped with the
                                    // current UTC time.
                                    productPart = new ProductPart
                                    {
                                        CreateDate = DateTime.UtcNow,
                                        Deleted = false,
                                    };
                                    break;
                                case Xls.Delete:
                                    // A delete row needs a numeric ProductPartId cell, since
                                    // int.Parse throws on a blank or non-numeric cell and fails
                                    // the import; an ID with no matching record is skipped
                                    // quietly.
                                    productPart = productPartController.GetProductPart(int.Parse(dataRow[Xls.ProductPartId].ToString()));
                                    if (productPart == null) continue; // skip to the next record
                                    productPartController.DeleteProductPart(productPart);
                                    // continue moves to the next row, so a delete row never
                                    // reaches the mapping, validation or save code below.
                                    continue;
                                default:
                                    continue;
                            }

                            //build entity
                            productPart.DefaultQuantity = int.Parse(dataRow[Xls.DefaultQuantity].ToString());
                            productPart.DisplayOrder = int.Parse(dataRow[Xls.DisplayOrder].ToString());
                            // A blank min or max cell becomes null rather than zero; a cell that
                            // is filled but not numeric throws.
                            productPart.MaxOrderQuantity = string.IsNullOrEmpty(dataRow[Xls.MaxOrderQuantity].ToString())
                                                               ? (int?) null
                                                               : int.Parse(dataRow[Xls.MaxOrderQuantity].ToString());
                            productPart.MinOrderQuantity = string.IsNullOrEmpty(dataRow[Xls.MinOrderQuantity].ToString())
                                                               ? (int?) null
                                                               : int.Parse(dataRow[Xls.MinOrderQuantity].ToString());
                            // A filled ModifierRule cell must hold one well-formed XML element;
                            // XElement.Parse throws on anything else, which fails the import.
                            productPart.ModifierRule = string.IsNullOrEmpty(dataRow[Xls.ModifierRule].ToString()) ? null : XElement.Parse(dataRow[Xls.ModifierRule].ToString());

                            // check values inserted for ProductComponentId or ProductComponentUrl
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.ProductComponentId].ToString()))
                            {
                                productPart.ProductComponentID = int.Parse(dataRow[Xls.ProductComponentId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.ProductComponentUrl].ToString()))
                            {
                                // The URL cell is matched against ProductComponentKey with the
                                // default string comparer, so case and spaces must match exactly;
                                // if several components share a key, the first one in the lookup
                                // is used.
                                if (productComponentsLookup.Contains(dataRow[Xls.ProductComponentUrl].ToString()))
                                {
                                    productPart.ProductComponentID = productComponentsLookup[dataRow[Xls.ProductComponentUrl].ToString()].FirstOrDefault().ProductComponentID;
                                }
                                else
                                {
                                    // An unknown key throws instead of leaving the component
                                    // unset; when both the ID and URL cells are blank, this block
                                    // is skipped and ProductComponentID keeps the new entity's
                                    // initial value, which ValidateEntity then judges.
                                    throw new ArgumentException(Xls.ValidationInvalidProductComponentUrl);
                                }
                            }

                            // check values inserted for ProductVariantId or ProductVariantSKU
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.ProductVariantId].ToString()))
                            {
                                productPart.ProductVariantID = int.Parse(dataRow[Xls.ProductVariantId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.ProductVariantSku].ToString()))
                            {
                                // The SKU is matched exactly and case-sensitively, and only
                                // against the variants returned by
                                // GetActiveProductVariantsByPortal for this portal, so a SKU
                                // missing from that list is reported as invalid.
                                if (productVariantsLookup.Contains(dataRow[Xls.ProductVariantSku].ToString()))
                                {
                                    productPart.ProductVariantID = productVariantsLookup[dataRow[Xls.ProductVariantSku].ToString()].FirstOrDefault().ProductVariantID;
                                }
                                else
                                {
                                    throw new ArgumentException(Xls.ValidationInvalidProductVariantSku);
                                }
                            }

                            // bool.Parse accepts only true or false, in any letter case and with
                            // surrounding spaces; a blank cell, 1/0 or yes/no throws.
                            productPart.Selected = bool.Parse(dataRow[Xls.Selected].ToString());
                            productPart.ShowPrice = bool.Parse(dataRow[Xls.ShowPrice].ToString());
                            productPart.ShowQuantity = bool.Parse(dataRow[Xls.ShowQuantity].ToString());
                            productPart.UpdateDate = DateTime.UtcNow;

                            //check if there are errors
                            var validationResult = productPartController.ValidateEntity(productPart, PortalId);
                            // ValidateEntity returns null on success; any result it returns
                            // becomes an exception, whose message the catch below wraps again with
                            // the row number.
                            if (validationResult != null)
                            {
                                throw new ArgumentException(Xls.ValidationRecordNumber + validationResult.LocalMessage);
                            }

                            //insert/update the product part
                            if (productPart.ProductPartID == 0)
                                productPartController.Insert(productPart);
                            else
                                productPartController.Update(productPart);
                        }
                    }
                    // Reached only after every row has been applied; without this call, disposing
                    // the scope rolls everything back.
                    transactionScope.Complete();
                }
                catch (Exception ex)
                {
                    // Rewraps the error with the failing row number, keeping the original as
                    // InnerException: an error on the third data row gives
                    // ValidationProductPartFromRecord, then 4, then Colon, then the inner message.
                    throw new ArgumentException(Xls.ValidationProductPartFromRecord + rowNumber + Xls.Colon + ex.Message, ex);
                }
            }

            // Runs only when the import succeeds, because a thrown exception skips it; a failed
            // import leaves the portal cache as it was.
            productPartController.RemoveCache(PortalId);
            // Turns the last row number back into a count: three data rows end at 4 and return 3.
            return (rowNumber - 1);
        }

        /// <summary>
        /// Imports required-product rows, each setting a ProductVariantID and a
        /// RequiredProductVariantID, using the same row numbering, transaction and error wrapping
        /// as ImportProductPart.
        /// </summary>
        private int ImportProductRequirement(DataTable dataTable)
        {
            var rowNumber = 1;

            // One SKU lookup, loaded once, serves both the product variant column and the required
            // variant column.
            var requiredProductController = new RequiredProductController();
            // note: cache with sku as key
            var productVariantsLookup = new ProductVariantController().GetActiveProductVariantsByPortal(PortalId).ToLookup(pv => pv.SKU);

            // insert or update each row
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        rowNumber++;
                        if (RowHasValues(dataRow))
                        {
                            RequiredProduct requiredProduct = null;
                            var operation = dataRow[Xls.Operation].ToString().ToLower();
                            switch (operation)
                            {
                                case Xls.Insert:
                                    // A new required product sets only CreateDate before the
                                    // mapping below fills the rest.
                                    requiredProduct = new RequiredProduct { CreateDate = DateTime.UtcNow };
                                    break;
                                case Xls.Delete:
                                    // A blank or non-numeric RequiredProductId cell throws and
                                    // fails the import; an ID with no matching record is skipped.
                                    requiredProduct = requiredProductController.GetRequiredProduct(int.Parse(dataRow[Xls.RequiredProductId].ToString()));
                                    if (requiredProduct == null) continue; // skip to the next record
                                    requiredProductController.Delete(requiredProduct);
                                    continue;
                                default:
                                    continue;
                            }

                            //build entity
                            requiredProduct.DeferDate = string.IsNullOrEmpty(dataRow[Xls.DeferDate].ToString())
                                                            ? (DateTime?) null
                                                            : TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dataRow[Xls.DeferDate].ToString(), CultureInfo.InvariantCulture), PortalSettings.TimeZone);
                            // DeferDate, set just above, is parsed with the invariant culture and
                            // read as portal-local time, so 10:00 in a UTC+2 portal zone is stored
                            // as 08:00 UTC; DeferInterval has no blank fallback, so its cell must
                            // be numeric.
                            requiredProduct.DeferInterval = int.Parse(dataRow[Xls.DeferInterval].ToString());
                            // Enum.ToObject does not check that the number is a defined
                            // IntervalType member, so the parsed integer is stored unchanged.
                            requiredProduct.DeferIntervalType = ((int) Enum.ToObject(typeof (IntervalType), int.Parse(dataRow[Xls.DeferIntervalType].ToString())));

                            // check values inserted for ProductVariantId or ProductVariantSKU
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.ProductVariantId].ToString()))
                            {
                                requiredProduct.ProductVariantID = int.Parse(dataRow[Xls.ProductVariantId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.ProductVariantSku].ToString()))
                            {
                                // Uses the same exact, case-sensitive SKU match as the part
                                // import; an unknown SKU throws.
                                if (productVariantsLookup.Contains(dataRow[Xls.ProductVariantSku].ToString()))
                                {
                                    requiredProduct.ProductVariantID = productVariantsLookup[dataRow[Xls.ProductVariantSku].ToString()].FirstOrDefault().ProductVariantID;
                                }
                                else
                                {
                                    throw new ArgumentException(Xls.ValidationInvalidProductVariantSku);
                                }
                            }

                            // Published and Quantity have no blank fallback, so a blank cell in
                            // either one throws.
                            requiredProduct.Published = bool.Parse(dataRow[Xls.Published].ToString());
                            requiredProduct.Quantity = int.Parse(dataRow[Xls.Quantity].ToString());

                            // check values inserted for RequiredProductVariantId or RequiredProductVariantSKU
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.RequiredProductVariantId].ToString()))
                            {
                                requiredProduct.RequiredProductVariantID = int.Parse(dataRow[Xls.RequiredProductVariantId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.RequiredProductVariantSku].ToString()))
                            {
                                // The required variant resolves through the same lookup, but a
                                // miss raises its own ValidationInvalidRequiredProductVariantSku
                                // message, so the user can tell which column was wrong.
                                if (productVariantsLookup.Contains(dataRow[Xls.RequiredProductVariantSku].ToString()))
                                {
                                    requiredProduct.RequiredProductVariantID = productVariantsLookup[dataRow[Xls.RequiredProductVariantSku].ToString()].FirstOrDefault().ProductVariantID;
                                }
                                else
                                {
                                    throw new ArgumentException(Xls.ValidationInvalidRequiredProductVariantSku);
                                }
                            }

                            requiredProduct.UpdateDate = DateTime.UtcNow;

                            //check if there are errors
                            var validationResult = requiredProductController.ValidateEntity(requiredProduct, PortalId);
                            // A non-null result means the entity failed validation; its
                            // LocalMessage becomes part of the error that is rethrown for this
                            // row.
                            if (validationResult != null)
                            {
                                throw new ArgumentException(Xls.ValidationRecordNumber + validationResult.LocalMessage);
                            }

                            //insert/update the required product
                            if (requiredProduct.RequiredProductID == 0)
                                requiredProductController.Insert(requiredProduct);
                            else
                                requiredProductController.Update(requiredProduct);
                        }
                    }
                    transactionScope.Complete();
                }
                catch (Exception ex)
                {
                    // Wraps the error with the failing row number in the same way as the part
                    // import, using the required-product prefix.
                    throw new ArgumentException(Xls.ValidationRequiredProductFromRecord + rowNumber + Xls.Colon + ex.Message, ex);
                }
            }

            // Returns the rows walked, blank ones included.
            return (rowNumber - 1);
        }

        /// <summary>
        /// Imports product-to-category rows, resolving the category and the product either by ID or
        /// by URL name, and always stamping the current portal.
        /// </summary>
        private int ImportProductCategory(DataTable dataTable)
        {
            var rowNumber = 1;

            // Categories and products are keyed by the text ContentLocale.GetValue returns for
            // their UrlName, so URL cells must match that text exactly; products come only from
            // GetActiveProducts.
            var pcController = new ProductCategoryController();
            // note: cache with urlName as key
            var categoriesLookup = new CategoryController().GetAll(PortalId).ToLookup(c => Fenrotor.Data.Dnn.ContentLocale.GetValue(c.UrlName));
            // note: cache with urlName as key
            var productsLookup = new ProductController().GetActiveProducts(PortalId).ToLookup(p => Fenrotor.Data.Dnn.ContentLocale.GetValue(p.UrlName));

            // insert or update each row
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        rowNumber++;
                        if (RowHasValues(dataRow))
                        {
                            ProductCategory productCategory = null;
                            var operation = dataRow[Xls.Operation].ToString().ToLower();
                            switch (operation)
                            {
                                case Xls.Insert:
                                    // A new assignment sets only CreateDate before mapping; the ID
                                    // and URL columns decide the rest.
                                    productCategory = new ProductCategory { CreateDate = DateTime.UtcNow };
                                    break;
                                case Xls.Delete:
                                    // A blank or non-numeric ProductCategoryId cell throws and
                                    // fails the import; an ID with no matching record is skipped.
                                    productCategory = pcController.GetProductCategory(int.Parse(dataRow[Xls.ProductCategoryId].ToString()));
                                    if (productCategory == null) continue; // skip to the next record
                                    pcController.Delete(productCategory);
                                    continue;
                                default:
                                    continue;
                            }

                            // check values inserted for CategoryId or CategoryUrl
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.CategoryId].ToString()))
                            {
                                productCategory.CategoryID = int.Parse(dataRow[Xls.CategoryId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.CategoryUrl].ToString()))
                            {
                                // An unknown category URL throws; when both category cells are
                                // blank, CategoryID keeps its initial value and ValidateEntity
                                // decides.
                                if (categoriesLookup.Contains(dataRow[Xls.CategoryUrl].ToString()))
                                {
                                    productCategory.CategoryID = categoriesLookup[dataRow[Xls.CategoryUrl].ToString()].FirstOrDefault().CategoryID;
                                }
                                else
                                {
                                    throw new ArgumentException(Xls.ValidationInvalidCategoryUrl);
                                }
                            }

                            // DefaultCategory has no blank fallback, so its cell must read true or
                            // false.
                            productCategory.DefaultCategory = bool.Parse(dataRow[Xls.DefaultCategory].ToString());
                            // The portal always comes from the running module, never from the
                            // sheet, so rows cannot target another portal.
                            productCategory.PortalID = PortalId;

                            // check values inserted for ProductId or ProductUrl
                            // note: if both are inserted then the ID will be used
                            if (!string.IsNullOrEmpty(dataRow[Xls.ProductId].ToString()))
                            {
                                productCategory.ProductID = int.Parse(dataRow[Xls.ProductId].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dataRow[Xls.ProductUrl].ToString()))
                            {
                                // With duplicate URL names, the first product in the lookup is
                                // used; an unknown name throws.
                                if (productsLookup.Contains(dataRow[Xls.ProductUrl].ToString()))
                                {
                                    productCategory.ProductID = productsLookup[dataRow[Xls.ProductUrl].ToString()].FirstOrDefault().ProductID;
                                }
                                else
                                {
                                    throw new ArgumentException(Xls.ValidationInvalidProductUrl);
                                }
                            }

                            //check if there are errors
                            var validationResult = pcController.ValidateEntity(productCategory, PortalId);
                            // A non-null result fails the whole import through the catch below.
                            if (validationResult != null)
                            {
                                throw new ArgumentException(Xls.ValidationRecordNumber + validationResult.LocalMessage);
                            }

                            //insert/update the product category
                            if (productCategory.ProductCategoryID == 0)
                                pcController.Insert(productCategory);
                            else
                                pcController.Update(productCategory);
                        }
                    }
                    // Commits only after every row has been applied.
                    transactionScope.Complete();
                }
                catch (Exception ex)
                {
                    // Wraps the error with the failing row number, keeping the original exception
                    // as InnerException.
                    throw new ArgumentException(Xls.ValidationProductCategoryFromRecord + rowNumber + Xls.Colon + ex.Message, ex);
                }
            }

            // Like the part import, clears the controller's portal cache only after a successful
            // commit.
            pcController.RemoveCache(PortalId);
            // Three data rows end at row number 4 and return 3.
            return (rowNumber - 1);
        }
    }
}
