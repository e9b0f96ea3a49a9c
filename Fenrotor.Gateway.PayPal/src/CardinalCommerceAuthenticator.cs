/*
 * Constructing the class only calls RuntimeSupport.Initializer.Initialize; it holds no state.
 */
namespace Fenrotor.Gateway.PayPal
{
    class CardinalCommerceAuthenticator
    {
        public CardinalCommerceAuthenticator()
        {
            RuntimeSupport.Initializer.Initialize();
        }
    }
}
