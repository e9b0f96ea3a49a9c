using System;
using System.Linq;

using DotNetNuke.Services.Localization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// What a validation found wrong. The screens show the message, a text of the shared resource
    /// file under the type's name when there is one, else the message the check gave.
    /// </summary>
    public enum ValidationType
    {
        InvalidCategoryEntity = 1,
        InvalidCoupon = 23,
        InvalidDistributorEntity = 2,
        InvalidFavoriteEntity = 3,
        InvalidFund = 4,
        InvalidManufacturerEntity = 5,
        InvalidProductAttributeEntity = 6,
        InvalidProductCategoryEntity = 7,
        InvalidProductComponentEntity = 8,
        InvalidProductEntity = 9,
        InvalidProductInventoryEntity = 10,
        InvalidProductPartEntity = 11,
        InvalidProductReviewEntity = 12,
        InvalidProductVariantEntity = 13,
        InvalidProductVariantGroupEntity = 14,
        InvalidProductVariantGroupOptionEntity = 15,
        InvalidProductVariantOptionEntity = 16,
        InvalidRelatedProductEntity = 17,
        InvalidRequiredProductEntity = 18,
        InvalidRewardsPoint = 24,
        InvalidSalesOrderDetailEntity = 19,
        InvalidSalesOrderEntity = 20,
        InvalidVoucher = 22,
        InvalidWarehouseEntity = 21
    }

    /// <summary>
    /// The part of the checkout a validation result comes from; None when it needs no prefix.
    /// </summary>
    public enum ValidationSource
    {
        None = 0
    }

    /// <summary>
    /// AddressValidationMethod.ValidationSeverity: a doubtful address only warns (2) or is refused (3).
    /// </summary>
    public static class ValidationSeverity
    {
        public const int Warning = 2;
        public const int Moderate = Warning;
        public const int Error = 3;
        public const int HighlyRestrictive = Error;
    }

    /// <summary>AddressValidationMethod.ValidationSeverity as Checkout/Standard25 compares it.</summary>
    public enum AddressValidationSeverities
    {
        Warning = ValidationSeverity.Warning,
        Exception = ValidationSeverity.Error
    }

    /// <summary>
    /// AddressValidationMethod.ValidationSeverity under the other names the screens use.
    /// </summary>
    public static class ValidationSeverityType
    {
        public const int Warning = ValidationSeverity.Warning;
        public const int Warn = ValidationSeverity.Warning;
        public const int Error = ValidationSeverity.Error;
        public const int Reject = ValidationSeverity.Error;
    }

    /// <summary>
    /// AddressValidationMethod.ValidationSeverity under the name a checkout display reads it by.
    /// </summary>
    public enum Severity
    {
        Warning = ValidationSeverity.Warning,
        Error = ValidationSeverity.Error
    }

    /// <summary>
    /// AddressValidationMethod.ValidationSeverity under the names the recurring order screen uses.
    /// </summary>
    public static class AddressValidationSeverityType
    {
        public const int Warning = ValidationSeverity.Warning;
        public const int NotApproved = ValidationSeverity.Error;
    }

    /// <summary>
    /// AddressValidationMethod.ValidationSeverity: Info (1) checks and lets every address pass.
    /// </summary>
    public static class ValidationSeverityCode
    {
        public const int Info = 1;
        public const int Block = ValidationSeverity.Error;
    }

    /// <summary>
    /// One finding of a Validate or ValidateEntity call; an empty list (or null) means valid.
    /// </summary>
    [Serializable]
    public class ValidationResult
    {
        /// <summary>
        /// Put between the messages of several results.
        /// </summary>
        public static string MessageDelimiter = "<br />";

        private readonly string message;

        public ValidationResult(ValidationType type)
            : this(type, null)
        {
        }

        public ValidationResult(ValidationType type, string message)
        {
            this.Type = type;
            this.message = message;
            this.ValidationSource = ValidationSource.None;
        }

        public ValidationType Type { get; private set; }

        public ValidationSource ValidationSource { get; set; }

        /// <summary>
        /// The client ID of the control the result is about, when a screen sets it.
        /// </summary>
        public string ControlClientId { get; set; }

        public string ResourceKey
        {
            get { return this.Type.ToString(); }
        }

        public string ResourceFile
        {
            get { return Global.FilePaths.GlobalSharedResourceFile; }
        }

        public string ResourceFileRoot
        {
            get { return this.ResourceFile; }
        }

        /// <summary>
        /// The text of the shared resource file for the type, null when it has none.
        /// </summary>
        public string ResourceString
        {
            get { return Localization.GetString(this.ResourceKey, this.ResourceFile); }
        }

        /// <summary>
        /// The message the check gave, else the type's text from the shared resource file.
        /// </summary>
        public string Message
        {
            get { return this.message ?? this.ResourceString; }
        }

        public string ConditionId { get { return this.ResourceKey; } }
        public string Description { get { return this.Message; } }
        public string Text { get { return this.Message; } }
        public string ErrorMessage { get { return this.GetLocalizedMessage(); } }
        public string FriendlyMessage { get { return this.GetLocalizedMessage(); } }
        public string LocalMessage { get { return this.GetLocalizedMessage(); } }
        public string LocalisedResultMessage { get { return this.GetLocalizedMessage(); } }
        public string ResultMessage { get { return this.GetLocalizedMessage(); } }

        /// <summary>
        /// The resource text for the type, else the message.
        /// </summary>
        public string GetLocalizedMessage()
        {
            string text = this.ResourceString;
            return String.IsNullOrEmpty(text) ? this.Message : text;
        }

        public string GetMessage()
        {
            return this.GetLocalizedMessage();
        }

        public string getMessage()
        {
            return this.GetLocalizedMessage();
        }

        /// <summary>
        /// The localized message with its {0}, {1}... placeholders filled from the arguments.
        /// </summary>
        public string GenerateMessage(params object[] args)
        {
            string text = this.GetLocalizedMessage();
            return args == null || args.Length == 0 ? text : String.Format(text, args.Select(a => a ?? "").ToArray());
        }
    }
}
