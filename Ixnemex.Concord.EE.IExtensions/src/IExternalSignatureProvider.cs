/*
 * Collects signature ink strokes and returns extra identifiers through ref parameters.
 */
using System.Windows.Ink;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface IExternalSignatureProvider
    {
        StrokeCollection CollectSignature(ref string extermalId, ref string extClientName);
    }
}
