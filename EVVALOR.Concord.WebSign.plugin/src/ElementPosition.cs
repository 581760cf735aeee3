namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// Position of an element to sign or fill on the WebSign server: kind, page, box and signer group.
    /// </summary>
    public class ElementPosition
    {
        public string ObjectKind { get; set; }

        public ushort PageNumber { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public int Group { get; set; }
    }
}
