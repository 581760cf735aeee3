using System.Windows;

namespace Ixnemex.Concord.EE.IExtensions
{
    public class SignatureInfo
    {
        public string Signer { get; set; }

        public bool IsSigned { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsDigitalSignatureOnly { get; set; }

        public Rect Position { get; set; }

        public ushort PageNumber { get; set; }
    }
}
