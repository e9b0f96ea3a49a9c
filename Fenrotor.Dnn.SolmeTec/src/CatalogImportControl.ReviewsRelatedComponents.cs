/*
 * Imports product reviews, related-product links and product components from DataTable rows, with
 * one method per entity kind built on the same pattern. Each method first reads the portal's
 * active products or variants into an in-memory lookup, using a key selector delegate cached in a
 * field. It then walks the rows inside one ReadCommitted TransactionScope. A lowercased action
 * cell decides whether a row builds a new entity, loads one by id, deletes one or is skipped.
 * Built rows are filled from named cells, validated and saved, and any failure is rethrown as an
 * ArgumentException that carries the row number.
 */
using System;
using System.Data;
using System.Linq;
using System.Transactions;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogImportControl : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Returns the number of rows walked, counting blank and skipped rows too; an empty table
        /// returns 0. The whole import commits or none of it does, because the scope is completed
        /// only after every row succeeds.
        /// </summary>
        private int ImportProductReviews(DataTable table)
        {
            ProductReviewController reviewController = new ProductReviewController();
            // The product query is enumerated into the lookup before the TransactionScope opens,
            // so the per-row key matching below works in memory and runs no query per row.
            IQueryable<Product> products = new ProductController().GetActiveProducts(base.PortalId);
            // The delegate is created on first use and kept in the field, so later imports reuse
            // the same instance.
            if (reviewProductKeySelector == null)
            {
                reviewProductKeySelector = new Func<Product, string>(GetReviewProductKey);
            }
            // ToLookup groups products that share a key instead of throwing on duplicates; the
            // FirstOrDefault calls below then take the first product of that group in query order.
            ILookup<string, Product> productLookup = products.AsEnumerable().ToLookup(reviewProductKeySelector);
            // rowNumber is incremented before each row is handled, so the first row is reported as
            // 2. For example, a three-row table ends with rowNumber 4 and the method returns 3.
            int rowNumber = 1;

            // TransactionScope defaults to Serializable, so ReadCommitted is set explicitly. If
            // Complete is never reached, disposing the scope rolls back the work enlisted in it.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        rowNumber++;
                        // Blank rows still advance rowNumber, so reported row numbers stay aligned
                        // with the table.
                        if (!IsNonBlankRow(row))
                            continue;

                        ProductReview review = null;
                        string action = row[HiddenStrings.StringTable.GetString(422050)].ToString().ToLower();
                        if (action == HiddenStrings.StringTable.GetString(422060))
                        {
                            review = new ProductReview();
                            review.CreateDate = DateTime.UtcNow;
                        }
                        else if (action == HiddenStrings.StringTable.GetString(422066))
                        {
                            // A blank or non-numeric id cell makes int.Parse throw, and the catch
                            // below reports the row.
                            review = reviewController.GetProductReview(int.Parse(row[HiddenStrings.StringTable.GetString(422072)].ToString()));
                            // An edit that names a missing review aborts the whole import. A
                            // delete that names a missing review, handled further down, is
                            // silently skipped instead.
                            if (review == null)
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(422106));
                        }
                        else
                        {
                            // Rows whose action matches none of the three values are skipped
                            // without error.
                            if (action != HiddenStrings.StringTable.GetString(422230))
                                continue;

                            review = reviewController.GetProductReview(int.Parse(row[HiddenStrings.StringTable.GetString(422236)].ToString()));
                            if (review == null)
                                continue;

                            // Deleted rows skip all field parsing and validation below.
                            reviewController.Delete(review);
                            continue;
                        }

                        review.Comment = ContentLocale.SetValue(review.Comment, row[HiddenStrings.StringTable.GetString(422270)].ToString());
                        review.OverallRating = int.Parse(row[HiddenStrings.StringTable.GetString(422288)].ToString());
                        // A product id cell takes precedence over the key cell. When both are
                        // blank, ProductID keeps its current value and validation decides whether
                        // that is acceptable.
                        if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(422318)].ToString()))
                        {
                            review.ProductID = int.Parse(row[HiddenStrings.StringTable.GetString(422340)].ToString());
                        }
                        else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(422362)].ToString()))
                        {
                            // Contains guarantees a non-empty group, so FirstOrDefault cannot
                            // return null on the next line.
                            if (productLookup.Contains(row[HiddenStrings.StringTable.GetString(422386)].ToString()))
                                review.ProductID = productLookup[row[HiddenStrings.StringTable.GetString(422410)].ToString()].FirstOrDefault().ProductID;
                            else
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(422434));
                        }
                        // bool.Parse accepts only "true" or "false", in any letter case and with
                        // surrounding spaces. Values such as "1", "yes" or a blank cell throw and
                        // abort the import.
                        review.Approved = bool.Parse(row[HiddenStrings.StringTable.GetString(422488)].ToString());
                        review.Email = row[HiddenStrings.StringTable.GetString(422508)].ToString();
                        review.FirstName = row[HiddenStrings.StringTable.GetString(422522)].ToString();
                        review.LastName = row[HiddenStrings.StringTable.GetString(422544)].ToString();
                        review.Title = ContentLocale.SetValue(review.Title, row[HiddenStrings.StringTable.GetString(422564)].ToString());
                        review.UpdateDate = DateTime.UtcNow;
                        // A blank user cell stores null rather than 0.
                        review.UserID = !string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(422578)].ToString())
                            ? int.Parse(row[HiddenStrings.StringTable.GetString(422594)].ToString())
                            : (int?)null;
                        review.UserHostAddress = row[HiddenStrings.StringTable.GetString(422610)].ToString();

                        // A non-null ValidationResult means the entity failed, and its
                        // LocalMessage is added to the error text.
                        ValidationResult validation = reviewController.ValidateEntity(review, base.PortalId);
                        if (validation != null)
                            throw new ArgumentException(HiddenStrings.StringTable.GetString(422644) + validation.LocalMessage);

                        // A new review still has ID 0, so it is inserted. A review loaded for
                        // editing has its stored ID, so it is updated.
                        if (review.ProductReviewID == 0)
                            reviewController.Insert(review);
                        else
                            reviewController.Update(review);
                    }
                    // Complete is reached only when every row has succeeded; any exception jumps
                    // past it.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // Every exception, including the ArgumentExceptions thrown above, is wrapped
                    // once more with the failing row number. The original stays available as
                    // InnerException.
                    throw new ArgumentException(string.Concat(new object[] { HiddenStrings.StringTable.GetString(422684), rowNumber, HiddenStrings.StringTable.GetString(422828), ex.Message }), ex);
                }
            }
            return rowNumber - 1;
        }

        /// <summary>
        /// Same flow as the review import, with two product references per row. Each reference
        /// resolves from an id cell first and from a key cell second, and the lookup uses the
        /// related-product key selector.
        /// </summary>
        private int ImportRelatedProducts(DataTable table)
        {
            RelatedProductController relatedProductController = new RelatedProductController();
            IQueryable<Product> products = new ProductController().GetActiveProducts(base.PortalId);
            if (relatedProductKeySelector == null)
            {
                relatedProductKeySelector = new Func<Product, string>(GetRelatedProductKey);
            }
            // Both ProductID and RelationProductID resolve against this single lookup of active
            // products.
            ILookup<string, Product> productLookup = products.AsEnumerable().ToLookup(relatedProductKeySelector);
            int rowNumber = 1;

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        rowNumber++;
                        if (!IsNonBlankRow(row))
                            continue;

                        RelatedProduct relatedProduct = null;
                        string action = row[HiddenStrings.StringTable.GetString(422836)].ToString().ToLower();
                        if (action == HiddenStrings.StringTable.GetString(422846))
                        {
                            relatedProduct = new RelatedProduct();
                            relatedProduct.CreateDate = DateTime.UtcNow;
                        }
                        else
                        {
                            if (action == HiddenStrings.StringTable.GetString(422852)
                                || action != HiddenStrings.StringTable.GetString(422858))
                                continue;

                            // A missing related product on a delete row is skipped rather than
                            // treated as an error.
                            relatedProduct = relatedProductController.GetRelatedProduct(int.Parse(row[HiddenStrings.StringTable.GetString(422864)].ToString()));
                            if (relatedProduct == null)
                                continue;

                            relatedProductController.Delete(relatedProduct);
                            continue;
                        }

                        // If both the id cell and the key cell are blank, ProductID is left at its
                        // default and validation decides the outcome.
                        if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(422900)].ToString()))
                        {
                            relatedProduct.ProductID = int.Parse(row[HiddenStrings.StringTable.GetString(422922)].ToString());
                        }
                        else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(422944)].ToString()))
                        {
                            if (productLookup.Contains(row[HiddenStrings.StringTable.GetString(422968)].ToString()))
                                relatedProduct.ProductID = productLookup[row[HiddenStrings.StringTable.GetString(422992)].ToString()].FirstOrDefault().ProductID;
                            else
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(423016));
                        }

                        // RelationProductID follows the same id-then-key order as ProductID above,
                        // with its own cells and its own error text.
                        if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(423070)].ToString()))
                        {
                            relatedProduct.RelationProductID = int.Parse(row[HiddenStrings.StringTable.GetString(423108)].ToString());
                        }
                        else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(423146)].ToString()))
                        {
                            if (productLookup.Contains(row[HiddenStrings.StringTable.GetString(423186)].ToString()))
                                relatedProduct.RelationProductID = productLookup[row[HiddenStrings.StringTable.GetString(423226)].ToString()].FirstOrDefault().ProductID;
                            else
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(423266));
                        }

                        ValidationResult validation = relatedProductController.ValidateEntity(relatedProduct, base.PortalId);
                        if (validation != null)
                            throw new ArgumentException(HiddenStrings.StringTable.GetString(423336) + validation.LocalMessage);

                        if (relatedProduct.RelatedProductID == 0)
                            relatedProductController.Insert(relatedProduct);
                        else
                            relatedProductController.Update(relatedProduct);
                    }
                    // The scope commits only after all rows have passed validation and been saved.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // The row number in the message is the row being processed when the exception
                    // was raised.
                    throw new ArgumentException(string.Concat(new object[] { HiddenStrings.StringTable.GetString(423376), rowNumber, HiddenStrings.StringTable.GetString(423520), ex.Message }), ex);
                }
            }
            return rowNumber - 1;
        }

        /// <summary>
        /// Same flow as the other imports, but the lookup is built over active product variants and
        /// the component cache is cleared after a successful run.
        /// </summary>
        private int ImportProductComponents(DataTable table)
        {
            ProductComponentController componentController = new ProductComponentController();
            // The variants arrive as a List, so ToLookup runs directly in memory with no
            // AsEnumerable step.
            System.Collections.Generic.List<ProductVariant> variants = new ProductVariantController().GetActiveProductVariantsByPortal(base.PortalId);
            if (componentVariantKeySelector == null)
            {
                componentVariantKeySelector = new Func<ProductVariant, string>(GetComponentVariantKey);
            }
            ILookup<string, ProductVariant> variantLookup = variants.ToLookup(componentVariantKeySelector);
            int rowNumber = 1;

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        rowNumber++;
                        if (!IsNonBlankRow(row))
                            continue;

                        ProductComponent component = null;
                        string action = row[HiddenStrings.StringTable.GetString(423528)].ToString().ToLower();
                        if (action == HiddenStrings.StringTable.GetString(423538))
                        {
                            component = new ProductComponent();
                            component.CreateDate = DateTime.UtcNow;
                            // New components start as not deleted; existing ones are loaded
                            // through GetActiveProductComponent.
                            component.Deleted = false;
                        }
                        else
                        {
                            if (action == HiddenStrings.StringTable.GetString(423544)
                                || action != HiddenStrings.StringTable.GetString(423550))
                                continue;

                            // A delete row whose id matches no active component is skipped without
                            // error.
                            component = componentController.GetActiveProductComponent(int.Parse(row[HiddenStrings.StringTable.GetString(423556)].ToString()));
                            if (component == null)
                                continue;

                            componentController.DeleteProductComponent(component);
                            continue;
                        }

                        // DisplayOrder must be an integer. A blank cell makes int.Parse throw,
                        // which aborts the import.
                        component.DisplayOrder = int.Parse(row[HiddenStrings.StringTable.GetString(423596)].ToString());
                        // The number is not checked against the ProductComponentType values. Any
                        // integer in the cell is stored unchanged.
                        component.ComponentType = (int.Parse(row[HiddenStrings.StringTable.GetString(423624)].ToString()));
                        component.Name = ContentLocale.SetValue(component.Name, row[HiddenStrings.StringTable.GetString(423654)].ToString());
                        // A blank key cell gets a freshly generated GUID string, so the component
                        // never receives an empty key.
                        component.ProductComponentKey = string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(423666)].ToString())
                            ? Guid.NewGuid().ToString()
                            : row[HiddenStrings.StringTable.GetString(423708)].ToString();
                        // The variant resolves from the id cell first and from the key cell
                        // second. If both are blank, ProductVariantID keeps its default.
                        if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(423750)].ToString()))
                        {
                            component.ProductVariantID = int.Parse(row[HiddenStrings.StringTable.GetString(423786)].ToString());
                        }
                        else if (!string.IsNullOrEmpty(row[HiddenStrings.StringTable.GetString(423822)].ToString()))
                        {
                            if (variantLookup.Contains(row[HiddenStrings.StringTable.GetString(423860)].ToString()))
                                component.ProductVariantID = variantLookup[row[HiddenStrings.StringTable.GetString(423898)].ToString()].FirstOrDefault().ProductVariantID;
                            else
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(423936));
                        }
                        // UpdateDate is set on every saved row, after the key and variant have
                        // been resolved.
                        component.UpdateDate = DateTime.UtcNow;

                        // Validation runs against the current portal, and a non-null result aborts
                        // the whole import.
                        ValidationResult validation = componentController.ValidateEntity(component, base.PortalId);
                        if (validation != null)
                            throw new ArgumentException(HiddenStrings.StringTable.GetString(424004) + validation.LocalMessage);

                        if (component.ProductComponentID == 0)
                            componentController.Insert(component);
                        else
                            componentController.Update(component);
                    }
                    // Without this call, disposing the scope rolls back every component written in
                    // this run.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(string.Concat(new object[] { HiddenStrings.StringTable.GetString(424044), rowNumber, HiddenStrings.StringTable.GetString(424188), ex.Message }), ex);
                }
            }
            // This line runs only when no exception escaped, after the scope has been disposed, so
            // the cache is cleared only for an import that completed.
            componentController.RemoveCache(base.PortalId);
            // The count includes blank and skipped rows, matching the two other imports.
            return rowNumber - 1;
        }
    }
}
