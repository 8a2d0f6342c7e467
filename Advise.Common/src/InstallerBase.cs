using System;
using System.Configuration.Install;
using System.ServiceProcess;
using ProjectBase.Install;
using ProjectBase.Utils;
using ProjectBase.Tools.Logging;
using Advise.Common.Tools.Logging;

namespace Advise.Common
{
    /// <summary>
    /// Class which encapsulate the installation of a service.
    /// It installs the service with an automatic start, a local system account and
    /// the inheriting classes must define the ServiceName property.
    /// </summary>
    public abstract class InstallerBase : Installer
    {
        protected ServiceProcessInstaller serviceProcessInstaller;
        protected ServiceInstallerEx serviceInstaller;


        /// <summary>
        /// Template method, the inheriting class must returns the name
        /// to register the service with.
        /// </summary>
        public abstract string ServiceName { get; }

        /// <summary>
        /// Allows for service dependency
        /// </summary>
        public virtual void AddDependencies(ServiceInstallerEx installer)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public InstallerBase()
        {
            // The constructor reads the abstract ServiceName and calls the virtual AddDependencies
            // before the derived constructor body runs, so overrides must not depend on fields
            // that body sets.
            try
            {
                this.serviceProcessInstaller = new ServiceProcessInstaller();
                this.serviceInstaller = new ServiceInstallerEx();

                this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
                this.serviceProcessInstaller.Username = null;
                this.serviceProcessInstaller.Password = null;

                this.serviceInstaller.DisplayName = this.ServiceName;
                this.serviceInstaller.StartType = ServiceStartMode.Automatic;
                // 60000 ms gives a one-minute delay before the service control manager restarts
                // the service after a failure.
                this.serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 60000)); // Try to restart the service in 60 sec in case of failure
                this.serviceInstaller.ServiceName = this.ServiceName;
                // The delayed start only has an effect because StartType is Automatic.
                this.serviceInstaller.DelayedAutoStart = true;

                // Dependencies are added after ServiceName is set, so an override can read the
                // configured installer.
                AddDependencies(serviceInstaller);

                // Both installers must be registered: the process installer supplies the
                // LocalSystem account and the service installer registers the service itself.
                this.Installers.Add(this.serviceProcessInstaller);
                this.Installers.Add(this.serviceInstaller);
            }
            catch (Exception exception)
            {
                // The error is logged and then rethrown so that installation fails visibly. This
                // first use of LoggerHelper.Logger builds the loggers from configuration.
                LoggerHelper.Logger.LogFatal(exception);
                throw;
            }
        }
    }
}
