/*
 * Body of the user lookup request; the lookup action reads Query as its search text.
 */
namespace Fenrotor.Dnn.ZenvaRel.Data
{
    public class UserLookupData
    {
        public int MaxItems { get; set; }
        public int ItemIndex { get; set; }
        public string Query { get; set; }
        public string SearchType { get; set; }

    }
}
