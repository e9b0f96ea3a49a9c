namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Column headers of the exported product component and product part sheets. They are the
    /// names the catalog import reads back (see <see cref="Xls"/>), so an exported sheet can be
    /// imported again.
    /// </summary>
    public static class ProductHeaders
    {
        public const string RowType = Xls.Operation;
        public const string ProductPartID = Xls.ProductPartId;
        public const string ProductComponentID = Xls.ProductComponentId;
        public const string ProductComponentKey = "ProductComponentKey";
        public const string ProductVariantID = Xls.ProductVariantId;
        public const string ProductVariantKey = "ProductVariantKey";
        public const string ComponentType = "ComponentType";
        public const string Name = "Name";
        public const string DefaultQuantity = Xls.DefaultQuantity;
        public const string DisplayOrder = Xls.DisplayOrder;
        public const string MaxOrderQuantity = Xls.MaxOrderQuantity;
        public const string MinOrderQuantity = Xls.MinOrderQuantity;
        public const string ModifierRule = Xls.ModifierRule;
        public const string Selected = Xls.Selected;
        public const string ShowPrice = Xls.ShowPrice;
        public const string ShowQuantity = Xls.ShowQuantity;
        public const string CreateDate = "CreateDate";
        public const string UpdateDate = "UpdateDate";
    }
}
