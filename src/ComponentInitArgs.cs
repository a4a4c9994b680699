/*
 * Carries the identifiers, alias, caller state and parameter string used when a component starts;
 * the utility and plugin variants add nothing and differ only by type.
 */
using System;

namespace BrivaTec
{
    public class ComponentInitArgs
    {
        //
        // Summary:
        //     获取或设置组件实例ID
        public String InstanceId { get; set; }

        //
        // Summary:
        //     获取或设置组件ID
        public String ComponentId { get; set; }

        //
        // Summary:
        //     获取或设置组件别名
        public String Alias { get; set; }

        public Object UserState { get; set; }

        //
        // Summary:
        //     获取或设置组件的参数
        public String Data { get; set; }
    }

    public class UtilityInitArgs : ComponentInitArgs
    {
    }

    public class PluginInitArgs : ComponentInitArgs
    {
    }
}
