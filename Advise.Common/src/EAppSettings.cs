namespace Advise.Common
{
    /// <summary>
    /// The app setting keys that are used in the application.
    /// </summary>
    public enum EAppSettings
    {
        /// <summary>
        /// Members are turned into app setting keys with ToString, so renaming a member changes the
        /// key it reads.
        /// </summary>
        DumpV2jobs,
        AgentNotificationKey,
        ClientNotificationKey,
        ApplicationName,
        ProcessorName,
        ProcessorNickName,
        ProcessorGroup,
        AutoAttachJobProcessors,
        VirtualIP,
        XsquareInternalNotification,
        XServerMaxConnection,
        ThreadPoolMinThreads
    }

}
