/*
 * Checks the container types against the IContainer rules. A plain container stores components
 * under a given or generated key and frees a key on removal by key, by component or by Clear. The
 * control and form containers parent their items to a host control and detach them on removal. A
 * ContainerCollection disposes the containers it holds, along with their items and their host.
 * Wrong component kinds, null components, empty keys and duplicate keys throw before anything is
 * placed in the host.
 */
using System;
using System.Windows.Forms;
using BrivaTec.Plugins;
using BrivaTec.Utilities;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// Containers and their collections.
    /// </summary>
    public class ContainerTests
    {
        [Fact]
        public void ContainersAddGetRemoveClearAndDispose()
        {
            UtilityBase keyed = new UtilityBase();
            UtilityBase unkeyed = new UtilityBase();
            // The owner is null here, and the container still stores and removes components.
            Container container = new Container(null);
            container.Add(keyed, "k");
            // Added without a key, this component takes a generated one, which does not clash with
            // "k".
            container.Add(unkeyed);
            Assert.Same(keyed, container.Get("k"));
            container.Remove("k");
            Assert.Null(container.Get("k"));
            // Re-adding under "k" succeeds because the earlier Remove freed the key. The same
            // holds after Remove by component and after Clear.
            container.Add(keyed, "k");
            container.Remove(keyed);
            Assert.False(container.ContainsKey("k"));
            container.Add(keyed, "k");
            container.Clear();
            Assert.False(container.ContainsKey("k"));

            using (Panel host = new Panel())
            {
                Container4Control controls = new Container4Control(null, host);
                UserControlPluginBase panel = new UserControlPluginBase();
                // Adding a control plugin sets the host as its parent, and removing it by key or
                // by component empties host.Controls.
                controls.Add(panel, "p");
                Assert.Same(host, panel.Parent);
                controls.Remove("p");
                Assert.Empty(host.Controls);
                controls.Add(panel);
                controls.Remove(panel);
                Assert.Empty(host.Controls);

                ContainerCollection collection = new ContainerCollection();
                collection.Add("controls", controls);
                collection.Add("plain", container);
                Assert.Same(controls, collection["controls"]);
                collection.RemoveByKey("plain");
                Assert.Equal(1, collection.Count);
                controls.Add(panel, "p");
                // Disposing the collection disposes the remaining container, which disposes both
                // the panel still in it and the host.
                collection.Dispose();
                Assert.True(panel.IsDisposed);
                Assert.True(host.IsDisposed);
            }
        }

        [Fact]
        public void ContainersRejectWrongKindsNullsAndDuplicateKeys()
        {
            using (Panel host = new Panel())
            using (WinFormPluginBase form = new WinFormPluginBase())
            {
                UtilityBase utility = new UtilityBase();
                Container container = new Container(null);
                container.Add(utility, "k");

                // The control container accepts only controls, so a utility gives
                // InvalidCastException. The form container rejects a user control the same way.
                Assert.Throws<InvalidCastException>(() => new Container4Control(null, host).Add(utility, "u"));
                Assert.Throws<InvalidCastException>(() => new Container4WinForm(null, host).Add(new UserControlPluginBase()));
                Assert.Throws<ArgumentNullException>(() => container.Add(null));
                // An empty key is refused with ArgumentNullException, just like a null component.
                Assert.Throws<ArgumentNullException>(() => container.Add(utility, ""));
                // A second component under the used key "k" gives ArgumentException.
                Assert.Throws<ArgumentException>(() => container.Add(new UtilityBase(), "k"));
                // Adding under the key "dialog" to a form plugin's own container collection throws
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => form.Containers.Add("dialog", container));
                // None of the refused adds left a control in the host.
                Assert.Empty(host.Controls);

                Container4WinForm forms = new Container4WinForm(null, host);
                forms.Add(form, "f");
                Assert.Same(host, form.Parent);
                // An embedded form has TopLevel set to false, which WinForms requires before a
                // Form can become a child control.
                Assert.False(form.TopLevel);
            }
        }
    }
}
