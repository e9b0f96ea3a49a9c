namespace Fenrotor.Globalization.Validation.SkyNet
{
    /// <summary>
    /// The city and postal code pair posted (as JSON) to the validation service.
    /// </summary>
    internal sealed class AddressQuery<TCity, TPostalCode>
    {
        public AddressQuery(TCity city, TPostalCode postalCode)
        {
            this.City = city;
            this.PostalCode = postalCode;
        }

        public TCity City { get; private set; }

        public TPostalCode PostalCode { get; private set; }
    }
}
