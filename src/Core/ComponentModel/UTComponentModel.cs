/*
 * Reads one component definition from an XML element's attributes into properties that only this
 * type and subclasses can set: id, a ComponentTag kind, type name, file, auto-start flag and
 * alias, plus start parameters taken from the element's first child. Parse delegates to the
 * virtual OnParsing, which subclasses may override. Until Parse runs, each property holds the
 * default assigned to its field.
 */
using System;
using System.Xml;

namespace BrivaTec.Core.ComponentModel
{
    internal class UTComponentModel : IXmlNodeParser
    {
        #region Xml Tags, XML节点中用到的属性名称

        //标签：ID
        public const String AttrID = "id";
        //标签：Type
        public const String AttrTag = "ntype";
        //标签：Path
        public const String AttrFilePath = "file";
        //标签: AutoStart
        public const String AttrAutoStart = "auto_start";
        //标签: TypeName
        public const String AttrTypeName = "typeName";
        //标签: AliasName
        public const String AttrAliasName = "aliasInstance";

        #endregion

        #region Ctor

        public UTComponentModel()
        {
        }

        #endregion

        #region Members

        private String _id = String.Empty;
        /// <summary>
        /// kDefaultPlugin is the kind until a parsed ntype attribute replaces it.
        /// </summary>
        private ComponentTag _ntype = ComponentTag.kDefaultPlugin;
        private String _typeName = String.Empty;
        private String _file = String.Empty;
        private Boolean _autoStart = false;
        private String _startParams = String.Empty;
        private String _aliasName = String.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// 组件ID
        /// </summary>
        public String ID
        {
            get { return _id; }
            protected set { _id = value; }
        }

        /// <summary>
        /// 组件类型
        /// </summary>
        public ComponentTag NType
        {
            get { return _ntype; }
            protected set { _ntype = value; }
        }

        /// <summary>
        /// 组件类型名称
        /// </summary>
        public String TypeName
        {
            get { return _typeName; }
            protected set { _typeName = value; }
        }
        
        /// <summary>
        /// 组件文件
        /// </summary>
        public String File
        {
            get { return _file; }
            protected set { _file = value; }
        }
        
        /// <summary>
        /// 是否自动启动
        /// </summary>
        public Boolean AutoStart
        {
            get { return _autoStart; }
            protected set { _autoStart = value; }
        }

        /// <summary>
        /// 启动参数
        /// </summary>
        public String StartParams
        {
            get { return _startParams; }
            protected set { _startParams = value; }
        }

        /// <summary>
        /// 组件别名
        /// </summary>
        public String AliasName
        {
            get { return _aliasName; }
            protected set { _aliasName = value; }
        }

        #endregion

        #region IXmlNodeParser

        /// <summary>
        /// 解析一个配置模型
        /// </summary>
        public void Parse(XmlNode node)
        {
            OnParsing(node);
        }
        
        protected virtual void OnParsing(XmlNode node)
        {
            // Each attribute read here must be present: a missing one makes the Attributes indexer
            // return null, and the Value access then throws. Every value is trimmed.
            _id = node.Attributes[AttrID].Value.Trim();
            // Enum.Parse is case-sensitive here and accepts a member name or a number; an unknown
            // name throws ArgumentException.
            _ntype = (ComponentTag)Enum.Parse(typeof(ComponentTag), node.Attributes[AttrTag].Value.Trim());
            _typeName = node.Attributes[AttrTypeName].Value.Trim();
            _file = node.Attributes[AttrFilePath].Value.Trim();
            // bool.Parse accepts only true or false, in any case; any other text throws
            // FormatException.
            _autoStart = bool.Parse(node.Attributes[AttrAutoStart].Value.Trim());
            _aliasName = node.Attributes[AttrAliasName].Value.Trim();
            // The first child of any node type supplies the parameters, untrimmed; an element with
            // no children keeps the empty string.
            if (node.HasChildNodes)
            {
                _startParams = node.FirstChild.InnerText;
            }
        }

        #endregion        
    }
}
