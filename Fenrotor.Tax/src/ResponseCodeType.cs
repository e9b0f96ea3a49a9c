namespace Fenrotor.Tax
{
    /// <summary>
    /// References response codes of a tax request.
    /// </summary>
    public enum ResponseCodeType
    {
        ///<summary>
        ///Transaction was Approved.
        ///</summary>
        Approved = 1,

        ///<summary>
        ///Transaction was Declined.
        ///</summary>
        Declined = 100,

        ///<summary>
        ///An error occured at the gateway.
        ///</summary>
        GatewayError = 200,

        ///<summary>
        ///An error occured during communication. Please attempt the transaction again at a later
        ///time.
        ///</summary>
        NetworkError = 300,

        // Names used by processors written against another version of this enumeration.
        Success = Approved,
        Decline = Declined,
        InvalidRequestOrError = Declined,
        Error = GatewayError,
        Errors = GatewayError,
        Exception = NetworkError,
        IOError = NetworkError
    }
}
