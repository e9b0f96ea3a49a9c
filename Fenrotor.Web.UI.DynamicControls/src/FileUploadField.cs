/*
 * Adds a file extension setting to InputField, stored as text in XML.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class FileUploadField : InputField
	{

		public FileUploadField()
			: base()
		{
			this.FileExtension = "";
		}

		public FileUploadField(XElement xField)
			: base(xField)
		{
			this.FileExtension = "";

			if (xField != null)
			{
				// A missing fileExtension element gives an empty string, so reading XML never
				// leaves this property null.
				this.FileExtension = xField.Element("fileExtension") == null ? "" : xField.Element("fileExtension").Value;
			}
		}

		public string FileExtension { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("fileUpload",
				new XElement("fileExtension", this.FileExtension),
				base.ToXElement().Elements()
				);

			return xField;
		}
	}
}
