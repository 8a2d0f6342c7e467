/*
 * Holds the values the dependency container needs: the service port, two root URLs and the plugin
 * repository. The path-based constructor builds a PluginRepository from the pipeline and add-in
 * paths and passes it to the main constructor, which does all the validation. The properties are
 * set only there.
 */
using System;
using Gateway.Plugin.Configuration;

namespace Gateway.DependencyInjection
{
    public class ContainerSettings
    {
        public ContainerSettings(
            int servicePort, 
            Uri rootUrl, 
            Uri agentStatusRootUrl, 
            string pipelinePath, 
            string addInPath) : this(servicePort, rootUrl, agentStatusRootUrl, new PluginRepository(pipelinePath, addInPath))
        {
        }

        public ContainerSettings(int servicePort, Uri rootUrl, Uri agentStatusRootUrl, IPluginRepository pluginRepository)
        {
            // Only rootUrl and pluginRepository are required. agentStatusRootUrl may be null, and
            // servicePort is not range-checked.
            if (rootUrl == null)
            {
                throw new ArgumentNullException("rootUrl");
            }

            if (pluginRepository == null)
            {
                throw new ArgumentNullException("pluginRepository");
            }

            AgentStatusRootUrl = agentStatusRootUrl;

            ServicePort = servicePort;
            RootUrl = rootUrl;
            PluginRepository = pluginRepository;
        }

        public int ServicePort
        {
            get;
            private set;
        }

        public Uri RootUrl
        {
            get;
            private set;
        }

        public Uri AgentStatusRootUrl
        {
            get;
            private set;
        }

        public IPluginRepository PluginRepository
        {
            get;
            private set;
        }

        
    }
}
