/*
 * Parse hands each Utilities/Utility and Plugins/Plugin child of the given node to a new
 * UTUtilityModel or UTPluginModel, which reads its own attributes, and then stores that model
 * under the id it parsed. Utilities are read before plugins, and the two sets live in separate
 * dictionaries, so a utility and a plugin may share an id. Dispose empties both dictionaries but
 * leaves them allocated.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BrivaTec.Core.ComponentModel
{
    /// <summary>
    /// Parsed configuration: the utility and plugin definitions under /xml/BrivaTec, each keyed by
    /// component id.
    /// </summary>
    internal class BrivaTecModel : IXmlNodeParser, IDisposable
    {
        #region Xml XmlPath

        //"/xml/BrivaTec"
        public const String XPathBrivaTec = "/xml/BrivaTec";

        //"Utilities/Utility"
        public const String XPathUtilites = "Utilities/Utility";
        //"Plugins/Plugin"
        public const String XPathPlugins = "Plugins/Plugin";

        #endregion

        #region Constructor

        /// <summary>
        /// Both dictionaries start empty, so a configuration with no utilities or plugins still
        /// yields usable, empty collections.
        /// </summary>
        public BrivaTecModel()
        {
            UtilityModels = new Dictionary<String, UTUtilityModel>();
            PluginModels = new Dictionary<String, UTPluginModel>();
        }

        #endregion

        #region IXmlNodeParser

        /// <summary>
        /// 解析一个配置模型
        /// </summary>
        public void Parse(XmlNode node)
        {
            // Relative paths, so node must be the BrivaTec element itself.
            XmlNodeList nodeList = node.SelectNodes(XPathUtilites);
            UTUtilityModel uModel;
            foreach (XmlNode childNode in nodeList)
            {
                uModel = new UTUtilityModel();
                uModel.Parse(childNode);
                // The indexer assignment means a later element with the same id replaces the
                // earlier definition instead of throwing as Add would.
                UtilityModels[uModel.ID] = uModel;
            }

            nodeList = node.SelectNodes(XPathPlugins);
            UTPluginModel pModel;
            foreach (XmlNode childNode in nodeList)
            {
                pModel = new UTPluginModel();
                pModel.Parse(childNode);
                PluginModels[pModel.ID] = pModel;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Public setters allow a dictionary to be replaced or set to null; Dispose checks for null
        /// before clearing.
        /// </summary>
        public Dictionary<String, UTUtilityModel> UtilityModels
        {
            get;
            set;
        }

        public Dictionary<String, UTPluginModel> PluginModels
        {
            get;
            set;
        }

        #endregion

        #region Dispose

        public Boolean Disposing
        {
            get;
            private set;
        }

        public Boolean IsDisposed
        {
            get;
            private set;
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (UtilityModels != null && UtilityModels.Count > 0)
                    {
                        UtilityModels.Clear();
                    }

                    if (PluginModels != null && PluginModels.Count > 0)
                    {
                        PluginModels.Clear();
                    }
                }
            }

            // Marked disposed even on repeat calls; a second call clears nothing.
            IsDisposed = true;
        }

        public void Dispose()
        {
            Disposing = true;
            Dispose(Disposing);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
