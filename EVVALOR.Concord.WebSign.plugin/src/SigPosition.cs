/*
 * Signature positions: a handwritten one sets object kind "HWSignature", and a digital one
 * replaces it with "DigSignature" after the base constructor runs.
 */
using System.Windows;
using System.Xml.Serialization;

namespace EVVALOR.Concord.WebSign.plugin
{
    public class SigPosition : ElementPosition
    {
        public SigPosition()
        {
            this.ObjectKind = "HWSignature";
        }
    }

    public class DigitalSigPosition : SigPosition
    {
        public DigitalSigPosition()
        {
            this.ObjectKind = "DigSignature";
        }
    }
}
