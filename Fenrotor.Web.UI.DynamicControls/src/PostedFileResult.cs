/*
 * Plain holder of four settable values, with no behavior or checks of its own.
 */
namespace Fenrotor.Web.UI.DynamicControls
{
	public class PostedFileResult
	{
		public string FileName { get; set; }

		public int ContentLength { get; set; }

		public string ContentType { get; set; }

		public string StorageFileName { get; set; }
	}
}
