/* The customer tables (src/Customers): address books, wish lists, vouchers, coupons, rewards points,
   rights and sellers; columns as mapped by the entity classes. */

/* DNN's own Users table, which the store reads (User.cs), is not made here: a DNN site has it, and
   the stand-in host gets it from stubs/DotNetNuke/DotNetNuke.sql, run before the modules' scripts. */

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_UserAddress] (
    [UserAddressID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [UserID] Int NOT NULL,
    [FirstName] NVarChar(256),
    [LastName] NVarChar(256),
    [Company] NVarChar(256),
    [Street] NVarChar(256),
    [City] NVarChar(256),
    [SubdivisionCode] NVarChar(256),
    [PostalCode] NVarChar(256),
    [CountryCode] NVarChar(256),
    [Email] NVarChar(256),
    [Phone] NVarChar(256),
    [PrimaryBilling] Bit NOT NULL,
    [PrimaryShipping] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_WishList] (
    [WishListID] Int NOT NULL IDENTITY PRIMARY KEY,
    [WishListGUID] UniqueIdentifier NOT NULL,
    [PortalID] Int NOT NULL,
    [UserID] Int NOT NULL,
    [WishListType] Int NOT NULL,
    [Name] NVarChar(256),
    [Published] Bit NOT NULL,
    [EventDate] DateTime,
    [EventCity] NVarChar(256),
    [EventSubdivisionCode] NVarChar(256),
    [EventCountryCode] NVarChar(256),
    [PersonalMessage] Xml,
    [RegistrantFirstName] NVarChar(256),
    [RegistrantLastName] NVarChar(256),
    [Registrant2FirstName] NVarChar(256),
    [Registrant2LastName] NVarChar(256),
    [ShippingCompany] NVarChar(256),
    [ShippingFirstName] NVarChar(256),
    [ShippingLastName] NVarChar(256),
    [ShippingStreet] NVarChar(256),
    [ShippingCity] NVarChar(256),
    [ShippingSubdivisionCode] NVarChar(256),
    [ShippingPostalCode] NVarChar(256),
    [ShippingCountryCode] NVarChar(256),
    [ShippingEmail] NVarChar(256),
    [ShippingPhone] NVarChar(256),
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_WishListDetail] (
    [WishListDetailID] Int NOT NULL IDENTITY PRIMARY KEY,
    [WishListID] Int NOT NULL,
    [ProductVariantID] Int NOT NULL,
    [DesiredQuantity] Int NOT NULL,
    [WishListDetailDate] DateTime NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_VoucherDefinition] (
    [VoucherDefinitionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [VendorID] Int NOT NULL,
    [Amount] Decimal(19,4) NOT NULL,
    [PaymentLimitType] Int NOT NULL,
    [Deleted] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Voucher] (
    [VoucherID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [VoucherDefinitionID] Int NOT NULL,
    [AssignedUserID] Int,
    [SalesOrderDetailID] Int,
    [Code] NVarChar(256),
    [InitialAmount] Decimal(19,4) NOT NULL,
    [Amount] Decimal(19,4) NOT NULL,
    [Status] Int NOT NULL,
    [IssueDate] DateTime NOT NULL,
    [Deleted] Bit NOT NULL,
    [AdminNotes] NVarChar(4000),
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_VoucherHistory] (
    [VoucherHistoryID] Int NOT NULL IDENTITY PRIMARY KEY,
    [VoucherID] Int NOT NULL,
    [SalesOrderID] Int,
    [HistoryDate] DateTime NOT NULL,
    [AmountAdjustment] Decimal(19,4) NOT NULL,
    [Operation] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Coupon] (
    [CouponID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [Code] NVarChar(256),
    [Active] Bit NOT NULL,
    [StartDate] DateTime,
    [StopDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_RewardsPoint] (
    [RewardsPointID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [UserID] Int NOT NULL,
    [Points] Int NOT NULL,
    [Status] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_RightDefinition] (
    [RightDefinitionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [Name] Xml,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Right] (
    [RightID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [RightDefinitionID] Int NOT NULL,
    [ProductVariantID] Int NOT NULL,
    [AssignedUserID] Int,
    [SalesOrderDetailID] Int,
    [Code] NVarChar(256),
    [IssueDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Seller] (
    [SellerID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [Name] Xml,
    [Email] NVarChar(256),
    [Deleted] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
);
