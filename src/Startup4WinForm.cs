/*
 * Hidden startup form that launches the application's first plugin. The host calls one of the
 * InitCore overloads before the form loads. OnLoad then hides the form, and OnRunFirst either just
 * logs headless mode or looks up the plugin by component id, alias and the WinForm plugin tag and
 * shows it through its handle.
 */
using System.Windows.Forms;
using System.ComponentModel;
namespace BrivaTec
{
    public class Startup4WinForm : Form
    {
        #region Member
        /// <summary>
        /// 对外的能力集合
        /// </summary>
        protected ICore _appCore = null;


        /// <summary>
        /// 指定程序最先运行的插件，通常是一个Form。
        /// </summary>
        private string _firstPluginCompId = null;
        /// <summary>
        /// Passed to FindPlugin together with the component id; it may stay null.
        /// </summary>
        private string _firstPluginInstAlias = null;

        /// <summary>
        /// Set only by the one-argument InitCore and never cleared, so once set it wins over a
        /// component id given through the other overload.
        /// </summary>
        private bool _isRunBackground = false;
        #endregion
        #region 引用的组件
        private IContainer components;
        #endregion
        #region 构造函数相关
        public Startup4WinForm()
        {
            InitializeComponent();
        }
        public void InitCore(ICore appCore, string componentId, string instanceAlias)
        {
            _appCore = appCore;
            _firstPluginCompId = componentId;
            _firstPluginInstAlias = instanceAlias;

        }
        public void InitCore(ICore appCore)                                                                              
        {
            _appCore = appCore;
            _isRunBackground = true;
        }

        #endregion
        #region 事件句柄重写区
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // Hidden before the first plugin runs, on top of the minimized, taskbar-less settings
            // in InitializeComponent, so the startup form itself never shows.
            this.Hide();
            OnRunFirst();
        }
        #endregion
        #region 工作函数 
        protected virtual void OnRunFirst()
        {
            // InitCore must have been called before the form loads; otherwise loading throws.
            if (_appCore == null)
            {
                throw new System.ArgumentNullException("传入的ICore对象时空的，不能进行其他操作。");
            }
            if(_isRunBackground)
            {
                _appCore.Log(LoggerType.kInfomation, "App启动采用无界面模式。");
                return;
            }

            // A null or empty component id outside headless mode also throws.
            if (string.IsNullOrEmpty(_firstPluginCompId))
            {
                throw new System.ArgumentNullException("传入的componentId为空值，这是程序首次运行的界面必须指定。");
            }

            var firstPlugin = _appCore.FindPlugin(_firstPluginCompId, _firstPluginInstAlias, (int)CompTagEnum.COMP_TAG_WINFORM_PLUGIN);
            // A missing plugin, and one whose handle is not a PluginHandle4WinForm, both end in
            // the error log with nothing shown.
            var firstHandle = firstPlugin as PluginHandle4WinForm;
                if (firstHandle != null)
                {
                    firstHandle.Show(null);
                }
                else
                {                   
                    _appCore.Log(LoggerType.kError, "【Startup4WinForm  】 :: OnRunFirst :: 未找到插件[ComponentId:{0},instanceAlias]:{1}",_firstPluginCompId,_firstPluginInstAlias);
                }
        }
        #endregion
        #region IDisposable
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The core reference is dropped on every dispose path, not only when disposing is
            // true.
            if (_appCore != null)
            { _appCore = null; }
            base.Dispose(disposing);
        }
 
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Startup4WinForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(116, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Startup4WinForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Startup4WinForm";
            this.WindowState = FormWindowState.Minimized;

            this.ResumeLayout(false);

        }

        #endregion

    }
}
