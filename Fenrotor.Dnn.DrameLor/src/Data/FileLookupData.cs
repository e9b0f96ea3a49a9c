/*
 * Plain settable holder for a query, a search type and paging values, with no logic.
 */
namespace Fenrotor.Dnn.DrameLor.Data
{
    public class FileLookupData
    {
        public int MaxItems { get; set; }
        public int ItemIndex { get; set; }
        public string Query { get; set; }
        public string SearchType { get; set; }
    }
}
