using Fenrotor.Machine;
using Fenrotor.Machine.OpenAI;
using System;
using System.Collections.Generic;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Drafts product content (overview, summary, specifications, category path, review comment and
    /// review title) through the text provider configured for the current portal. Each method sends
    /// a single query built from the product's name, brand, codes and the target language.
    /// </summary>
    public class MachineController
    {
        /// <summary>
        /// Provides access to the machine learner.
        /// </summary>
        /// <returns>An instance of the machine learner.</returns>
        private Learner GetLearner(int portalId)
        {
            ConfigurationController configurationController = new ConfigurationController();
            Configuration configuration = configurationController.GetCachedConfigurationByPortal(portalId);
            // The provider is matched by exact, case-sensitive comparison with "OpenAI". Any other
            // value, including an empty one, gives null, and every generator then returns empty
            // content instead of failing.
            if (configuration.MachineProvider == "OpenAI")
            {
                return new OpenAILearner(configuration.MachineProvidersOpenAIAPIKey);
            }
            return null;
        }

        /// <summary>
        /// Generates a product overview for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>Product overview.</returns>
        public string GenerateProductOverview(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            // The portal is taken from the ambient storefront context, so this method needs a
            // current request context and cannot run detached from one.
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                // The verbatim string keeps the line break and the leading indentation of the
                // source inside the query text. This means the exact prompt sent depends on how
                // this code is formatted.
                string query = $@"
                    In {language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                // Each optional field is appended on its own line only when it is non-empty,
                // always in the order brand, SKU, Mfg SKU, UPC. The product name is always
                // included, even when it is null or empty.
                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                // When the reply is not approved, the provider's message is raised as
                // InvalidOperationException. Callers must be ready for that exception as well as
                // for an empty string.
                QueryResponse response = learner.Query(new QueryRequest { Query = query });
                if (response.Approved)
                {
                    return response.Result;
                }
                // Only reached after a refused query. When no learner is configured, the method
                // returns an empty string instead.
                throw new InvalidOperationException(response.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generates a product summary for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>Product summary.</returns>
        public string GenerateProductSummary(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                string query = $@"
                    In {language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                QueryResponse response = learner.Query(new QueryRequest { Query = query });
                if (response.Approved)
                {
                    return response.Result;
                }
                throw new InvalidOperationException(response.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generates product specifications for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>Formatted specification.</returns>
        public string GenerateProductSpecifications(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                // This prompt has no leading "In " and no leading line break, unlike the overview,
                // summary and category prompts, so the language value is the first word of the
                // query.
                string query = $@"{language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                QueryResponse response = learner.Query(new QueryRequest { Query = query });
                if (response.Approved)
                {
                    return response.Result;
                }
                throw new InvalidOperationException(response.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generates product categories for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>List of categories.</returns>
        public List<string> GenerateProductCategory(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            // Created before the learner check, so the method never returns null. With no learner,
            // or an empty reply, it returns an empty list.
            List<string> result = new List<string>();
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                string query = $@"
                    In {language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                // Unlike the other generators, this query ends with an explicit instruction for
                // delimited categories, and the parsing below depends on the reply taking that
                // shape.
                query = $@"{query}...write a list of delimited categories for a product.";

                // Randomness is set to 0 only for categories, so repeated calls for the same
                // product should tend to give the same path. The other generators leave it at its
                // default.
                QueryResponse response = learner.Query(new QueryRequest { Query = query, Randomness = 0 });
                if (response.Approved)
                {
                    string categories = response.Result;
                    // A null or empty approved result gives an empty list rather than an
                    // exception, so callers cannot tell it apart from having no learner
                    // configured.
                    if (!string.IsNullOrEmpty(categories))
                    {
                        // Surrounding whitespace and any leading or trailing '>' are stripped
                        // before splitting, so a reply such as "> Home > Tools >" does not yield
                        // empty first or last entries.
                        categories = categories.Trim().Trim('>');
                        // Keeps only the text after the first colon, dropping a label like
                        // "Categories:". When there is no colon, IndexOf returns -1 and the +1
                        // makes this Substring(0), which leaves the string unchanged.
                        categories = categories.Substring(categories.IndexOf(':') + 1);
                        // Categories are expected as a path delimited by '>'. For "Home > Tools >
                        // Drills" the result is ["Home", "Tools", "Drills"], trimmed and kept in
                        // reply order. Empty segments in the middle, as in "A >> B", are still
                        // added as empty strings.
                        foreach (string category in categories.Split('>'))
                        {
                            result.Add(category.Trim());
                        }
                    }
                }
                else
                {
                    // A refused query throws here, while an empty approved reply simply returns
                    // the empty list.
                    throw new InvalidOperationException(response.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Generates a product review comment for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>Product review comment.</returns>
        public string GenerateProductReviewComment(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                // Starts with the language value directly, in the same form as the specifications
                // and title prompts.
                string query = $@"{language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                QueryResponse response = learner.Query(new QueryRequest { Query = query });
                if (response.Approved)
                {
                    // Removes every occurrence of the "Customer:" label, not only a leading one,
                    // and then trims. Result is assumed to be non-null when the response is
                    // approved.
                    return response.Result.Replace("Customer:", "").Trim();
                }
                throw new InvalidOperationException(response.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generates a product review title for a product based on the provided information.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="sku">Product SKU.</param>
        /// <param name="manufacturerName">Product manufacturer name.</param>
        /// <param name="manufacturerSku">Product manufacturer SKU.</param>
        /// <param name="upc">Product UPC.</param>
        /// <param name="language">Language to return the content in.</param>
        /// <returns>Product review title.</returns>
        public string GenerateProductReviewTitle(string productName, string sku, string manufacturerName, string manufacturerSku, string upc, string language)
        {
            Learner learner = GetLearner(StorefrontContext.Current.PortalSettings.PortalId);
            if (learner != null)
            {
                string query = $@"{language}, product information...
                    Product name: {productName}{Environment.NewLine}";

                if (!string.IsNullOrEmpty(manufacturerName))
                {
                    query = $@"{query}Brand name: {manufacturerName}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    query = $@"{query}SKU: {sku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(manufacturerSku))
                {
                    query = $@"{query}Mfg SKU: {manufacturerSku}{Environment.NewLine}";
                }
                if (!string.IsNullOrEmpty(upc))
                {
                    query = $@"{query}UPC: {upc}{Environment.NewLine}";
                }

                QueryResponse response = learner.Query(new QueryRequest { Query = query });
                if (response.Approved)
                {
                    // Strips the "Summary: " label, including its trailing space, wherever it
                    // appears. A "Summary:" with no following space is left in place.
                    return response.Result.Replace("Summary: ", "").Trim();
                }
                throw new InvalidOperationException(response.Message);
            }
            return string.Empty;
        }
    }
}
