namespace solneVo.Models
{
    /// <summary>
    /// One document of a batch: Data is the XML to sign, Content the signed XML.
    /// </summary>
    public class ItemData
    {
        public string Id { get; set; }
        public byte[] Data { get; set; }
        public string Content { get; set; }
    }
}
