/*
 * Registers a service plugin in a Container or in the core's top container, using the plugin's
 * InstanceId as its key and doing no UI thread marshalling.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaTec
{
    public class PluginHandle4Service : PluginHandle
    {
        public PluginHandle4Service(ICore4PluginHandle core, IPlugin plugin)
            : base(core, plugin)
        {
        }

        public void AddToContainer(Container container = null)
        {

            if (container != null)
            {
                container.Add(_plugin, _plugin.InstanceId);

            }
            else
            {
                _core.Add2TopContainer(_plugin);
            }
        }

        /// <summary>
        /// 从容器中移除掉
        /// </summary>
        public void RemoveFromContainer(Container container)
        {
            // With no container, the plugin is unregistered from the core; with a container, it is
            // only removed from that container and stays registered.
            if (container != null)
            {
                container.Remove(_plugin.InstanceId);
            }
            else
            {
                _core.RemovePlugin(_plugin);
            }
        }
    }
}
