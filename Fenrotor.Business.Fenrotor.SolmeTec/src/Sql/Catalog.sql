/* The catalog and pricing tables of the store (Fenrotor.Business.Fenrotor.SolmeTec, src/Catalog), columns as
   mapped by the entity classes. Run after SolmeTec.sql on an empty database; DNN replaces the tokens. */

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Product] (
    [ProductID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductKey] NVarChar(256),
    [ProductType] Int NOT NULL,
    [SellerID] Int,
    [ProductAttributeGroupID] Int,
    [Name] Xml,
    [Summary] Xml,
    [Overview] Xml,
    [OverviewName] Xml,
    [Specifications] Xml,
    [SpecificationsName] Xml,
    [Terms] Xml,
    [TermsName] Xml,
    [FAQ] Xml,
    [FAQName] Xml,
    [BuyingGuide] Xml,
    [BuyingGuideName] Xml,
    [PageTitle] Xml,
    [MetaDescription] Xml,
    [MetaKeywords] Xml,
    [UrlName] Xml,
    [Extension] Xml,
    [DynamicFormCode] Xml,
    [AvailabilityRule] Xml,
    [DisplayOrder] Int NOT NULL,
    [DisplayTemplate] NVarChar(256),
    [ProductDetailUrl] NVarChar(256),
    [CountryCodes] NVarChar(MAX),
    [RedirectUrl] NVarChar(256),
    [Active] Bit NOT NULL,
    [Published] Bit NOT NULL,
    [Featured] Bit NOT NULL,
    [Deleted] Bit NOT NULL,
    [AllowInternetOrder] Bit NOT NULL,
    [AllowPhoneOrder] Bit NOT NULL,
    [AllowProductReview] Bit NOT NULL,
    [ShowAddToCart] Bit NOT NULL,
    [ShowAddToWishList] Bit NOT NULL,
    [ShowBuyNow] Bit NOT NULL,
    [ShowInventory] Bit NOT NULL,
    [ShowMSRP] Bit NOT NULL,
    [ShowPrice] Bit NOT NULL,
    [ShowQuantity] Bit NOT NULL,
    [ShowRewardPoints] Bit NOT NULL,
    [ShowSKU] Bit NOT NULL,
    [ShowSavings] Bit NOT NULL,
    [ShowSeeDetails] Bit NOT NULL,
    [ShowSocialShare] Bit NOT NULL,
    [ShowUpdate] Bit NOT NULL,
    [StartDate] DateTime,
    [StopDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductVariant] (
    [ProductVariantID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int NOT NULL,
    [ProductVariantKey] NVarChar(256),
    [SKU] NVarChar(256),
    [PartNumber] NVarChar(256),
    [ManufacturerSKU] NVarChar(256),
    [DistributorSKU] NVarChar(256),
    [UniversalProductCode] NVarChar(256),
    [ManufacturerID] Int,
    [DistributorID] Int,
    [WarehouseID] Int,
    [TaxClassID] Int,
    [RightDefinitionID] Int,
    [VoucherDefinitionID] Int,
    [Name] Xml,
    [Summary] Xml,
    [Overview] Xml,
    [OverviewName] Xml,
    [Specifications] Xml,
    [SpecificationsName] Xml,
    [Terms] Xml,
    [TermsName] Xml,
    [FAQ] Xml,
    [FAQName] Xml,
    [BuyingGuide] Xml,
    [BuyingGuideName] Xml,
    [PageTitle] Xml,
    [MetaDescription] Xml,
    [MetaKeywords] Xml,
    [UrlName] Xml,
    [Extension] Xml,
    [DynamicFormCode] Xml,
    [PriceText] Xml,
    [AvailabilityRule] Xml,
    [BookingRule] Xml,
    [ModifierRule] Xml,
    [PlaceOrderActionRule] Xml,
    [PromotionRule] Xml,
    [PromotionStartDate] DateTime,
    [PromotionStopDate] DateTime,
    [BasePrice] Decimal(19,4) NOT NULL,
    [Price] Decimal(19,4) NOT NULL,
    [MSRP] Decimal(19,4),
    [ProductCost] Decimal(19,4),
    [ShippingPrice] Decimal(19,4) NOT NULL,
    [HandlingPrice] Decimal(19,4) NOT NULL,
    [RequireShipping] Bit NOT NULL,
    [RequireHandling] Bit NOT NULL,
    [ShippingCode] NVarChar(256),
    [Weight] Float NOT NULL,
    [Height] Float NOT NULL,
    [Width] Float NOT NULL,
    [Depth] Float NOT NULL,
    [PackageType] Int NOT NULL,
    [SalesType] Int NOT NULL,
    [InventoryUnitType] Int NOT NULL,
    [InventoryEmptyBehavior] Int NOT NULL,
    [Inventory] Int,
    [MinInventory] Int,
    [MaxInventory] Int,
    [DefaultQuantity] Int NOT NULL,
    [MinOrderQuantity] Int,
    [MaxOrderQuantity] Int,
    [MinOrderUnit] Int,
    [MaxOrderUnit] Int,
    [PreorderInterval] Int NOT NULL,
    [MinBookingDate] DateTime,
    [MaxBookingDate] DateTime,
    [MinBookingTime] Time,
    [MaxBookingTime] Time,
    [RecurringInterval] Int NOT NULL,
    [RecurringIntervalType] Int NOT NULL,
    [RecurringMinRepeat] Int,
    [RecurringMaxRepeat] Int,
    [StartRecurringInterval] Int NOT NULL,
    [StartRecurringIntervalType] Int NOT NULL,
    [StartRecurringDate] DateTime,
    [CreditInterval] Int,
    [CreditIntervalType] Int NOT NULL,
    [ExchangeInterval] Int,
    [ExchangeIntervalType] Int NOT NULL,
    [RefundInterval] Int,
    [RefundIntervalType] Int NOT NULL,
    [RepairInterval] Int,
    [RepairIntervalType] Int NOT NULL,
    [RewardPoints] Int,
    [AllowRewardsPoint] Bit NOT NULL,
    [AllowProductComparison] Bit NOT NULL,
    [AllowRecurringGroupOrders] Bit NOT NULL,
    [IssueFund] Bit NOT NULL,
    [DownloadFile] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [Published] Bit NOT NULL,
    [Deleted] Bit NOT NULL,
    [StartDate] DateTime,
    [StopDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Category] (
    [CategoryID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ParentCategoryID] Int,
    [CategoryKey] NVarChar(256),
    [Name] Xml,
    [Description] Xml,
    [PageTitle] Xml,
    [MetaDescription] Xml,
    [MetaKeywords] Xml,
    [UrlName] Xml,
    [Extension] Xml,
    [AvailabilityRule] Xml,
    [DisplayTemplate] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [Published] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductCategory] (
    [ProductCategoryID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int NOT NULL,
    [CategoryID] Int NOT NULL,
    [Primary] Bit NOT NULL,
    [FeaturedOrder] Int,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Manufacturer] (
    [ManufacturerID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ManufacturerKey] NVarChar(256),
    [Name] Xml,
    [Description] Xml,
    [PageTitle] Xml,
    [MetaDescription] Xml,
    [MetaKeywords] Xml,
    [Extension] Xml,
    [UrlName] Xml,
    [Email] NVarChar(256),
    [Phone] NVarChar(256),
    [DisplayTemplate] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [Published] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Distributor] (
    [DistributorID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [DistributorKey] NVarChar(256),
    [Name] Xml,
    [Description] Xml,
    [PageTitle] Xml,
    [MetaDescription] Xml,
    [MetaKeywords] Xml,
    [Extension] Xml,
    [UrlName] Xml,
    [Email] NVarChar(256),
    [Phone] NVarChar(256),
    [DisplayTemplate] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [Published] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Gallery] (
    [GalleryID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [CategoryID] Int,
    [ProductID] Int,
    [ProductVariantID] Int,
    [MediaFile] Xml,
    [MediaType] Xml,
    [AlternateText] Xml,
    [ParentKey] NVarChar(256),
    [Format] Int NOT NULL,
    [Family] Int,
    [Width] Int,
    [Height] Int,
    [Zoomable] Bit NOT NULL,
    [Featured] Bit NOT NULL,
    [Enabled] Bit NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductComponent] (
    [ProductComponentID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductVariantID] Int NOT NULL,
    [ProductComponentKey] NVarChar(256),
    [Name] Xml,
    [ComponentType] Int NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [Deleted] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductPart] (
    [ProductPartID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductComponentID] Int NOT NULL,
    [ProductVariantID] Int NOT NULL,
    [DefaultQuantity] Int NOT NULL,
    [MinOrderQuantity] Int,
    [MaxOrderQuantity] Int,
    [ModifierRule] Xml,
    [Selected] Bit NOT NULL,
    [ShowPrice] Bit NOT NULL,
    [ShowQuantity] Bit NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [Deleted] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductReview] (
    [ProductReviewID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int NOT NULL,
    [UserID] Int,
    [UserHostAddress] NVarChar(256),
    [FirstName] NVarChar(256),
    [LastName] NVarChar(256),
    [Email] NVarChar(256),
    [Title] Xml,
    [Comment] Xml,
    [OverallRating] Int NOT NULL,
    [Approved] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_RequiredProduct] (
    [RequiredProductID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductVariantID] Int NOT NULL,
    [RequiredProductVariantID] Int NOT NULL,
    [Quantity] Int NOT NULL,
    [DeferInterval] Int NOT NULL,
    [DeferIntervalType] Int NOT NULL,
    [DeferDate] DateTime,
    [Published] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_RelatedProduct] (
    [RelatedProductID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int NOT NULL,
    [RelationProductID] Int NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_CrosssellProduct] (
    [CrosssellProductID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int,
    [OfferProductID] Int NOT NULL,
    [Title] NVarChar(256),
    [Description] NVarChar(MAX),
    [AvailabilityRule] Xml,
    [DisplayOrder] Int NOT NULL,
    [Published] Bit NOT NULL,
    [StartDate] DateTime,
    [StopDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_Warehouse] (
    [WarehouseID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [SellerID] Int,
    [WarehouseKey] NVarChar(256),
    [Name] Xml,
    [Description] Xml,
    [Street] NVarChar(256),
    [City] NVarChar(256),
    [SubdivisionCode] NVarChar(256),
    [PostalCode] NVarChar(256),
    [CountryCode] NVarChar(256),
    [Email] NVarChar(256),
    [Phone] NVarChar(256),
    [Deleted] Bit NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductAttributeGroup] (
    [ProductAttributeGroupID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [Name] Xml,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [Description] Xml
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductAttributeDefinition] (
    [ProductAttributeDefinitionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductAttributeGroupID] Int,
    [Name] Xml,
    [HelpText] Xml,
    [ProductAttributeType] Int NOT NULL,
    [Comparable] Bit NOT NULL,
    [Filterable] Bit NOT NULL,
    [StepSize] NVarChar(256),
    [Published] Bit NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL,
    [ProductAttributeDefinitionKey] NVarChar(256),
    [Description] Xml,
    [Searchable] Bit NOT NULL DEFAULT 0
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductAttributeDefinitionSelection] (
    [ProductAttributeDefinitionSelectionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [ProductAttributeDefinitionID] Int NOT NULL,
    [Text] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductAttribute] (
    [ProductAttributeID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductAttributeDefinitionID] Int NOT NULL,
    [ProductID] Int,
    [ProductVariantID] Int,
    [BooleanValue] Bit,
    [DecimalValue] Decimal(19,4),
    [IntegerValue] Int,
    [SelectionValue] NVarChar(256),
    [StringValue] Xml,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductVariantGroup] (
    [ProductVariantGroupID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductID] Int NOT NULL,
    [ProductVariantGroupKey] NVarChar(256),
    [Name] Xml,
    [HelpText] Xml,
    [FieldType] Int NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductVariantGroupOption] (
    [ProductVariantGroupOptionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [ProductVariantGroupID] Int NOT NULL,
    [ProductVariantGroupOptionKey] NVarChar(256),
    [Name] Xml,
    [ColorCode] NVarChar(256),
    [ImageFile] NVarChar(256),
    [DisplayOrder] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_ProductVariantOption] (
    [ProductVariantOptionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [ProductVariantID] Int NOT NULL,
    [ProductVariantGroupOptionID] Int NOT NULL,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO

CREATE TABLE {databaseOwner}[{objectQualifier}SolmeTec_SalesPromotion] (
    [SalesPromotionID] Int NOT NULL IDENTITY PRIMARY KEY,
    [PortalID] Int NOT NULL,
    [SalesPromotionKey] NVarChar(256),
    [Name] Xml,
    [PromotionType] Int NOT NULL,
    [PromotionRule] Xml,
    [Active] Bit NOT NULL,
    [DisplayOrder] Int NOT NULL,
    [StartDate] DateTime,
    [StopDate] DateTime,
    [CreateDate] DateTime NOT NULL,
    [UpdateDate] DateTime NOT NULL,
    [RowVersion] rowversion NOT NULL
)
GO
