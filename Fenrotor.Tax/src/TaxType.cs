namespace Fenrotor.Tax
{
    ///<summary>
    /// Merchant tax type.
    /// </summary>
    public enum TaxType
    {
        ///<summary>
        ///Gets a value indicating the tax type is for a Product.
        ///</summary>
        Product = 1,

        ///<summary>
        ///Gets a value indicating the tax type is for Shipping.
        ///</summary>
        Shipping = 2,

        ///<summary>
        ///Gets a value indicating the tax type is for Handling.
        ///</summary>
        Handling = 3,

        ///<summary>
        ///The name used for a product line by processors written against another version of this enumeration.
        ///</summary>
        Sales = Product
    }
}
