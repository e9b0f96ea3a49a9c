namespace Fenrotor.Dnn.DrameLor.Data
{
    /// <summary>A file of a folder as the editor shows it; the body of a file delete.</summary>
    public class MediaFileData
    {
        public string Folder { get; set; }
        public string Name { get; set; }
        public string Src { get; set; }
        public string Type { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
