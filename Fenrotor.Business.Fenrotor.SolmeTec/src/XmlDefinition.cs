/*
 * Supplies the element and attribute names shared by the code that writes a mail's XML and the
 * code that reads the template's result back, so both sides spell each name the same way. Each
 * constant's value is its own name without the leading underscore, and callers use the constant
 * rather than the literal. Renaming a constant only changes code, but changing a value changes the
 * XML itself, and every reader of that XML must then use the new name.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Element and attribute names of the XML that CommunicationController builds for a mail and
    /// reads back from the mail template's result.
    /// </summary>
    public static class XmlDefinition
    {
        /// <summary>
        /// These are const fields, so their values are copied into each calling assembly when it
        /// compiles; after a value changes, every assembly that uses it must be rebuilt, or it
        /// keeps writing and reading the old name.
        /// </summary>
        public const string _Alias = "Alias";
        public const string _Aliases = "Aliases";
        public const string _BasePrice = "BasePrice";
        public const string _Bcc = "Bcc";
        public const string _City = "City";
        public const string _CountryCode = "CountryCode";
        public const string _CultureCode = "CultureCode";
        public const string _CustomerAccount = "CustomerAccount";
        public const string _DefaultTabID = "DefaultTabID";
        public const string _District = "District";
        public const string _Email = "Email";
        public const string _EmailSender = "EmailSender";
        public const string _FirstName = "FirstName";
        public const string _From = "From";
        public const string _General = "General";
        public const string _HTMLBody = "HTMLBody";
        /// <summary>
        /// XML names are case-sensitive, so the capitals here, as in HTTPAlias, ID, MSRP and SKU,
        /// are part of the name: an element written as Sku would not match a lookup by _SKU.
        /// </summary>
        public const string _HTTPAlias = "HTTPAlias";
        public const string _HomeTab = "HomeTab";
        public const string _ID = "ID";
        public const string _Image = "Image";
        public const string _Images = "Images";
        public const string _InStock = "InStock";
        public const string _InventoryUnitType = "InventoryUnitType";
        public const string _IsPrimary = "IsPrimary";
        public const string _LastName = "LastName";
        public const string _MSRP = "MSRP";
        public const string _Name = "Name";
        public const string _Phone = "Phone";
        public const string _Portal = "Portal";
        public const string _PortalAliasID = "PortalAliasID";
        public const string _PortalID = "PortalID";
        public const string _PostalCode = "PostalCode";
        public const string _PreviousInStock = "PreviousInStock";
        public const string _Product = "Product";
        public const string _ProductUrl = "ProductUrl";
        public const string _Profile = "Profile";
        public const string _ProfileProperties = "ProfileProperties";
        public const string _Role = "Role";
        public const string _Right = "Right";
        public const string _Rights = "Rights";
        public const string _Roles = "Roles";
        public const string _Root = "Root";
        public const string _SKU = "SKU";
        public const string _SalesOrder = "SalesOrder";
        public const string _SalesOrderDetails = "SalesOrderDetails";
        public const string _SalesPayments = "SalesPayments";
        public const string _Store = "Store";
        public const string _StoreName = "StoreName";
        public const string _Street = "Street";
        public const string _SubdivisionCode = "SubdivisionCode";
        public const string _Subject = "Subject";
        public const string _Summary = "Summary";
        public const string _Tabs = "Tabs";
        public const string _TextBody = "TextBody";
        public const string _To = "To";
        public const string _Type = "Type";
        public const string _Unit = "Unit";
        public const string _Url = "Url";
        public const string _UserID = "UserID";
        public const string _Username = "Username";
        public const string _Voucher = "Voucher";
        public const string _Vouchers = "Vouchers";
        public const string _Warehouse = "Warehouse";
        public const string _WarehouseID = "WarehouseID";
    }
}
