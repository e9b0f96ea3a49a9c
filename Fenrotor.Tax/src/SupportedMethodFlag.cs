using System;

namespace Fenrotor.Tax
{
    /// <summary>
    /// Used by processors to determine which methods are supported. This flag allows bitmasking of supported methods with the <see cref="Processor.SupportedMethods">SupportedMethods</see> property.
    /// </summary>
    [Flags()]
    public enum SupportedMethodFlag
    {
        ///<summary>
        ///Indictates that the processor supports the GetTaxRates method.
        ///</summary>
        GetTaxRates = 1,

        ///<summary>
        ///Indictates that the processor supports the CommitTax method.
        ///</summary>
        CommitTax = 2,

        ///<summary>
        ///Indictates that the processor supports the CancelTax method.
        ///</summary>
        CancelTax = 4
    }
}
