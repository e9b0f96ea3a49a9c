namespace Fenrotor.Dnn.DrameLor.Data
{
    /// <summary>A folder the editor can pick images from.</summary>
    public class FolderData
    {
        public string Name { get; set; }
        public string Src { get; set; }
    }
}
