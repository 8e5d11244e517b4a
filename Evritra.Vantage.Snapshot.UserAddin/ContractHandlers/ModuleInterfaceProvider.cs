namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers
{
    /// <summary>
    /// Hands the snapshot handlers the module interface that does their job.
    /// </summary>
    public class ModuleInterfaceProvider
    {
        /// <summary>
        /// Each call returns a new ModuleInterface.
        /// </summary>
        protected static IModuleInterface CreateNewModuleInterface()
        {
            return new ModuleInterface();
        }
    }
}
