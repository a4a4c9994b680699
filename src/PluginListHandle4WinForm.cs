/*
 * Adds no members; it only forwards its constructor arguments to PluginListHandle.
 */
using System.Collections.Generic;

namespace BrivaTec
{
    public class PluginListHandle4WinForm : PluginListHandle
    {
        public PluginListHandle4WinForm(ICore4Plugin core, List<IPlugin> plugins) : base(core, plugins)
        {
        }
    }
}
