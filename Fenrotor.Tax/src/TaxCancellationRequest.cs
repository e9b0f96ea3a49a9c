namespace Fenrotor.Tax
{
    ///<summary>
    ///A request detailing information about a certain query of a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxCancellationRequest
    {
        ///<summary>
        ///Identifier corresponding to a shopping cart order. 
        ///</summary>
        public string OrderID
        {
            get { return this.orderID; }
            set { this.orderID = value; }
        }
        /// <summary>
        /// Defaults to an empty string rather than null, so a fresh request never carries a null
        /// order identifier.
        /// </summary>
        private string orderID = "";
    }
}
