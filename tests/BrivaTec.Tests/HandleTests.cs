/*
 * Tests the plugin handles that a console-mode core returns for the plugins it holds after
 * StartCore. A WinForm plugin shows and hides, is embedded in and detached from a form container,
 * opens modally with and without a dialog container, and on Close is disposed and dropped from the
 * core. A control plugin is placed in, shown in, hidden in and removed from a control container,
 * and Close disposes it and takes it out of its host. A service plugin joins and leaves an
 * explicit container while staying in the core, and leaves the core when removed from the default
 * container.
 */
using System;
using System.Windows.Forms;
using BrivaTec.Core;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// WinForm, control and service plugins through their handles.
    /// </summary>
    public class HandleTests
    {
        [Fact]
        public void WinFormPluginShowsHidesEmbedsAndCloses()
        {
            using (CoreBase core = Helpers.StartCore())
            using (Form host = new Form())
            {
                // The test relies on the "MainForm" plugin with alias "main" being findable right
                // after StartCore.
                PluginHandle4WinForm handle = (PluginHandle4WinForm)core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl);
                TestMainForm form = Helpers.Plugin<TestMainForm>(handle);
                Container4WinForm container = new Container4WinForm(null, host);
                host.Show();

                handle.Show();
                Assert.True(form.Visible);
                handle.Hide();
                Assert.False(form.Visible);

                // Embedding uses the instance id both as the container key and as the form's Name.
                handle.AddToContainer(handle.InstanceId, container);
                Assert.Same(host, form.Parent);
                Assert.Equal(handle.InstanceId, form.Name);
                Assert.Same(form, container.Get(handle.InstanceId));
                // With false the form is only detached: it is shown again and closed below.
                handle.RemoveFromContainer(container, false);
                Assert.Null(form.Parent);
                Assert.False(container.ContainsKey(handle.InstanceId));

                handle.Show();
                // Close disposes the form and unregisters it, so FindPlugin by its instance id
                // then returns null.
                handle.Close();
                Assert.True(form.IsDisposed);
                Assert.Null(core.FindPlugin(handle.InstanceId, (int)PlugingTypeEnum.kWinFormControl));
            }
        }

        /// <summary>
        /// Opens a form modally and closes it from a WinForms timer, which keeps ticking inside
        /// ShowDialog's own message loop. It returns whether the form was modal when the timer
        /// first saw it visible, so a show that is not modal yields false.
        /// </summary>
        private static bool ShowDialogClosedByTimer(Form form, Action showDialog)
        {
            bool wasModal = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    if (form.Visible)
                    {
                        timer.Stop();
                        wasModal = form.Modal;
                        // Setting DialogResult ends ShowDialog. A modally shown form is then
                        // hidden but not disposed.
                        form.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                showDialog();
            }
            return wasModal;
        }

        [Fact]
        public void WinFormPluginShowsAsDialogWithAndWithoutContainer()
        {
            using (CoreBase core = Helpers.StartCore())
            using (Form owner = new Form())
            {
                PluginHandle4WinForm handle = (PluginHandle4WinForm)core.FindPlugin("MainForm", "main", (int)PlugingTypeEnum.kWinFormControl);
                Form form = Helpers.Plugin<Form>(handle);
                Container4Dialog container = new Container4Dialog(null, owner);
                owner.Show();

                Assert.True(ShowDialogClosedByTimer(form, () => handle.ShowDialog()));
                // The form opens modally both with no container and with a dialog container.
                // Afterwards it is hidden but not disposed, so the handle can show it again.
                Assert.True(ShowDialogClosedByTimer(form, () => handle.ShowDialog(container)));
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
            }
        }

        [Fact]
        public void ControlPluginIsPlacedShownHiddenRemovedAndClosed()
        {
            using (CoreBase core = Helpers.StartCore())
            using (Form host = new Form())
            {
                // The "Panel" plugin with alias "panel" is looked up under the control tag, and
                // its handle is the control kind.
                PluginHandle4Control handle = (PluginHandle4Control)core.FindPlugin("Panel", "panel", (int)PlugingTypeEnum.kControl);
                Control control = Helpers.Plugin<Control>(handle);
                Container4Control container = new Container4Control(null, host);
                host.Show();

                handle.AddToContainer(handle.InstanceId, container);
                Assert.Same(host, control.Parent);
                Assert.Same(control, container.Get(handle.InstanceId));
                handle.Hide();
                Assert.False(control.Visible);
                // Show places the control in the given container. A null container throws
                // ArgumentNullException, as asserted below.
                handle.Show(container);
                Assert.True(control.Visible);
                // With false the control is only detached from the host, not disposed, so it can
                // be added again below.
                handle.RemoveFromContainer(container, false);
                Assert.Null(control.Parent);
                Assert.Throws<ArgumentNullException>(() => handle.Show(null));

                handle.AddToContainer(handle.InstanceId, container);
                // Closing while still embedded both disposes the control and removes it from the
                // host's Controls.
                handle.Close();
                Assert.True(control.IsDisposed);
                Assert.Empty(host.Controls);
                Assert.Null(core.FindPlugin(handle.InstanceId, (int)PlugingTypeEnum.kControl));
            }
        }

        [Fact]
        public void ServicePluginIsAddedToAndRemovedFromContainers()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                PluginHandle4Service handle = (PluginHandle4Service)core.FindPlugin("Echo", "echo", (int)PlugingTypeEnum.kService);
                Container container = new Container(null);

                // A service handle stores the plugin object itself in the container, keyed by the
                // instance id.
                handle.AddToContainer(container);
                Assert.Same(handle.Plugin, container.Get(handle.InstanceId));
                handle.RemoveFromContainer(container);
                Assert.False(container.ContainsKey(handle.InstanceId));
                // Removing from an explicit container leaves the plugin registered with the core.
                Assert.NotNull(core.FindPlugin(handle.InstanceId, (int)PlugingTypeEnum.kService));

                // After adding with no argument, RemoveFromContainer(null) takes the plugin out of
                // the core as well: FindPlugin then returns null.
                handle.AddToContainer();
                handle.RemoveFromContainer(null);
                Assert.Null(core.FindPlugin(handle.InstanceId, (int)PlugingTypeEnum.kService));
            }
        }
    }
}
