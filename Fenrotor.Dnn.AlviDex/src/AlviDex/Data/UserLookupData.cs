namespace Fenrotor.Dnn.AlviDex.Data
{
    /// <summary>
    /// The body of a user lookup: the property to search by (UserName, UserId, Email or a profile
    /// property name) and the value to look for.
    /// </summary>
    public class UserLookupData
    {
        public string SearchType { get; set; }

        public string Query { get; set; }
    }
}
