namespace Alvario.Modules.Core
{
    /// <summary>
    /// Base interface for all modules.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Method is called, when the module was registered. So you khow that your module will be
        /// used now.
        /// </summary>
        void OnRegister();

        /// <summary>
        /// Method is called, when the game was initialized completely.
        /// </summary>
        void OnGameInitialized();

        /// <summary>
        /// Can be used to clean up, open connections, log player out if used,
        /// save sessions.
        /// </summary>
		void Dispose();
	}
}
