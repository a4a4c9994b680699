/*
 * Plugin definition, parsed exactly like the base model and adding only its element name.
 */
using System;
using System.Xml;

namespace BrivaTec.Core.ComponentModel
{
    internal class UTPluginModel : UTComponentModel
    {
        #region Xml Nodes, XML节点

        public const String XNamePlugin = "Plugin";

        #endregion
    }
}
