namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    using Business.Fenrotor.SolmeTec;

    /// <summary>
    /// The attribute kinds under the names the product list filters use. Each is the kind of
    /// Global.ProductAttributeType whose value the filter reads: a switch the boolean value, a
    /// numeric range the integer value, a date range the decimal value, a select list the
    /// selections.
    /// </summary>
    internal static class ProductAttributeType
    {
        public const int SelectList = Global.ProductAttributeType.Selection;
        public const int Switch = Global.ProductAttributeType.Boolean;
        public const int NumericRange = Global.ProductAttributeType.Integer;
        public const int DateRange = Global.ProductAttributeType.Decimal;
    }
}
