/*
 * Declares a request type with no members, so it carries no data.
 */
namespace Fenrotor.Gateway
{
    public class RefreshAccessTokenRequest
    {
    }
}
