using Alvario.Modules.Processes;

namespace PelnoLor.Processes
{
    /// <summary>
    /// Interface to realize a process listener, which will listen to a process
    /// and do something when it is finished.
    /// </summary>
    public interface IProcessListener
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:PelnoLor.Processes.IProcessListener"/> is attached to the specified process.
        /// </summary>
        /// <returns><c>true</c> if is attached to the specified process; otherwise, <c>false</c>.</returns>
        /// <param name="process">Process.</param>
        bool IsAttachedTo(Process process);

        /// <summary>
        /// Attachs to the process
        /// </summary>
        /// <param name="process">Process.</param>
        void AttachTo(Process process);

        /// <summary>
        /// Detachs the process
        /// </summary>
        /// <param name="process">Process.</param>
        void DetachFrom(Process process);
    }
}
