/*
 * Returns an image path through a callback instead of a return value.
 */
using System;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface IExternalImageProvider
    {
        void ProvideImagePath(Action<string> callback);
    }
}
