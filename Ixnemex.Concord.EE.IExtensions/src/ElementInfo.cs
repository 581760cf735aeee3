/*
 * Describes one signature, stamp or image placed on a page, with its signer, mandatory flag, fill
 * state and rectangle. DocumentInfo reads IsMandatory and Filled to judge completion.
 */
using System.Windows;

namespace Ixnemex.Concord.EE.IExtensions
{
    public class ElementInfo
    {
        public enum ElenentInfoType
        {
            Signature, Stamp, Image
        }

        public ushort ElementId { get; set; }

        public ElenentInfoType ElementType { get; set; }

        public string Signer { get; set; }

        public bool IsMandatory { get; set; }

        public string GroupName { get; set; }

        public bool Filled { get; set; }

        public Rect Position { get; set; }

        public ushort PageNumber { get; set; }
    }
}
