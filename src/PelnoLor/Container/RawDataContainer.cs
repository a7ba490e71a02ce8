/*
 * Base of the singletons whose content comes from a raw text (json or csv) in RawData, delivered by
 * a FileRequestHandler request or loaded by the subclass itself. Such a container can be initialised
 * as soon as its raw data has arrived; subclasses that don't wait for data say so.
 */
using PelnoLor.Core;

namespace PelnoLor.Container
{
    public abstract class RawDataContainer : SingleInitializable
    {
        public virtual string RawData { get; set; }

        public override bool CanBeInitialized
        {
            get { return RawData != null; }
        }
    }
}
