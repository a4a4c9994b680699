/*
 * Covers the runtime behind the core. One test creates plugins and utilities on a started core and
 * finds them by instance id, by component id plus alias, by user object or by component id alone,
 * until they are removed. Other tests cover the Collection4Cache used for lookups, parsing of the
 * configuration XML, and ComponentFactory loading types from assemblies named in several ways.
 * Each config is written to its own Guid-named temp file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using BrivaTec.Core;
using BrivaTec.Core.Collection;
using BrivaTec.Core.ComponentModel;
using BrivaTec.Core.Configuration;
using BrivaTec.Core.Runtime;
using BrivaTec.Utilities;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// Creating, finding and removing components, and the instance ids, configuration and
    /// assembly loading that rests on.
    /// </summary>
    public class RuntimeTests
    {
        private const int Service = (int)PlugingTypeEnum.kService;

        [Fact]
        public void CreatedPluginsAndUtilitiesAreFoundUntilRemoved()
        {
            using (CoreBase core = Helpers.StartCore())
            {
                long mark = Helpers.LogMark();
                // Startup already made Echo_0 with init data start-data, so this one becomes
                // Echo_1.
                PluginHandle created = core.CreatePlugin(Service, "Echo", "e2", "uo", "data");
                IUtility tool = core.CreateUtility("Tool", "t2", "uo", "data");
                EchoService echo = Helpers.Plugin<EchoService>(created);

                Assert.Equal("Echo_1", created.InstanceId);
                Assert.Equal("data", echo.Record.InitData);
                Assert.Equal("start-data", Helpers.Plugin<EchoService>(core.FindPlugin("Echo_0", Service)).Record.InitData);
                Assert.Same(echo, core.FindPlugin("Echo_1", Service).Plugin);
                Assert.Same(echo, core.FindPlugin("Echo", "e2", Service).Plugin);
                // The object cast selects the user-object overload rather than the component-id
                // one. Only the new plugin was given "uo".
                Assert.Equal(new IPlugin[] { echo }, core.FindPlugins((object)"uo", Service).PluginList);
                // Echo_0 and Echo_1.
                Assert.Equal(2, core.FindPlugins("Echo", Service).PluginList.Count);
                // The three plugins from the config plus the new Echo.
                Assert.Equal(4, core.FindAll().PluginList.Count);
                Assert.Equal("Tool_1", tool.InstanceId);
                Assert.Equal("uo", tool.UserObject);
                // Reflection reads the utility runtime's private top container, to show that
                // CreateUtility registers the utility there under its instance id and
                // RemoveComponent takes it out.
                IContainer top = (IContainer)typeof(RuntimeMgmt4Utility).GetField("_topContainer", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(typeof(CoreBase).GetField("_runtime4Utility", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(core));
                Assert.Same(tool, top.Get("Tool_1"));
                // CreatePlugin returns null instead of throwing for both failing ids; the Nope
                // failure is logged with its tag and component id.
                Assert.Null(core.CreatePlugin(Service, "Nope", "x"));
                Assert.Null(core.CreatePlugin(Service, "Missing", "x"));
                Assert.Contains("创建Plugin[tag:2001,compId：Nope", Helpers.LogSince(mark));

                core.RemovePlugin(echo);
                // Both the config's Tool and the created one are removed, so FindUtility finds
                // none afterwards.
                core.RemoveComponent(core.FindUtility("Tool"));
                core.RemoveComponent(tool);

                Assert.Null(core.FindPlugin("Echo_1", Service));
                Assert.Single(core.FindPlugins("Echo", Service).PluginList);
                // With no plugin holding "uo", the lookup returns null, not an empty list.
                Assert.Null(core.FindPlugins((object)"uo", Service));
                Assert.Null(core.FindUtility("Tool"));
                Assert.False(top.ContainsKey("Tool_1"));
            }
        }

        /// <summary>
        /// Builds a UtilityBase with component id log and the given instance id, passing null for
        /// Init's first two arguments, so the cache can hold many distinct entries.
        /// </summary>
        private static UtilityBase Log(string instanceId)
        {
            UtilityBase log = new UtilityBase();
            log.Init(null, null, new UtilityInitArgs { ComponentId = "log", InstanceId = instanceId });
            return log;
        }

        [Fact]
        public void CacheLookupsHoldWhileAnotherThreadAddsAndRemoves()
        {
            Collection4Cache<IUtility> cache = new Collection4Cache<IUtility>();
            // After these 500 adds, the writer keeps adding one extra entry and removing it. A
            // reader should therefore always count 500 or 501 under log.
            for (int i = 0; i < 500; i++)
            {
                cache.Add("log", "log_" + i, Log("log_" + i));
            }
            // The finally sets stop and joins the writer, so the thread ends with the test even
            // when an assert fails.
            bool stop = false;
            Thread writer = new Thread(() =>
            {
                for (int i = 500; !stop; i++)
                {
                    cache.Add("log", "log_" + i, Log("log_" + i));
                    cache.Remove("log_" + i);
                }
            });
            writer.Start();
            try
            {
                for (int i = 0; i < 2000; i++)
                {
                    // None of these utilities has a user object, so the object overload finds
                    // nothing.
                    Assert.Empty(cache.FindList((object)"uo"));
                    Assert.InRange(cache.FindList("log").Count, 500, 501);
                }
            }
            finally
            {
                stop = true;
                writer.Join();
            }
        }

        [Fact]
        public void NextInstanceIdFollowsTheHighestSuffix()
        {
            Collection4Cache<IUtility> cache = new Collection4Cache<IUtility>();
            // An empty cache starts at suffix 0. With log_0 and log_3 present, the next id is one
            // above the highest, log_4, not the gap log_1.
            Assert.Equal("log_0", cache.NextInstanceId("log"));
            cache.Add("log", "log_0", new UtilityBase());
            cache.Add("log", "log_3", new UtilityBase());
            Assert.Equal("log_4", cache.NextInstanceId("log"));
            Assert.Empty(cache.FindList((object)"uo"));
        }

        /// <summary>
        /// Wraps the given Plugin element in the xml/BrivaTec/Plugins path.
        /// </summary>
        private static string WriteConfig(string plugin)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<xml><BrivaTec><Plugins>" + plugin + "</Plugins></BrivaTec></xml>");
            return path;
        }

        [Fact]
        public void ConfigErrorsComeAsBrivaTecXmlParseException()
        {
            // Upper-case TRUE still parses as true, and the p child becomes StartParams.
            string good = "<Plugin id='A' ntype='kService' typeName='T' file='F' auto_start='TRUE' aliasInstance='a'><p>x</p></Plugin>";
            BrivaTecModel model = BrivaTecXmlParser.ParseBrivaTecXml(WriteConfig(good));
            UTPluginModel a = model.PluginModels["A"];
            Assert.Equal(ComponentTag.kService, a.NType);
            Assert.True(a.AutoStart);
            Assert.Equal("x", a.StartParams);

            string noAlias = "<Plugin id='A' ntype='kService' typeName='T' file='F' auto_start='true' />";
            string badTag = "<Plugin id='A' ntype='service' typeName='T' file='F' auto_start='true' aliasInstance='a' />";
            // Each failure surfaces as BrivaTecXmlParseException with the cause kept inside. A
            // missing aliasInstance gives NullReferenceException, the lower-case ntype "service"
            // gives ArgumentException, and an absent file gives FileNotFoundException.
            Exception missingAttribute = Assert.Throws<BrivaTecXmlParseException>(() => BrivaTecXmlParser.ParseBrivaTecXml(WriteConfig(noAlias)));
            Exception badNType = Assert.Throws<BrivaTecXmlParseException>(() => BrivaTecXmlParser.ParseBrivaTecXml(WriteConfig(badTag)));
            Exception missingFile = Assert.Throws<BrivaTecXmlParseException>(() => BrivaTecXmlParser.ParseBrivaTecXml(Path.Combine(Helpers.Dir, "none.xml")));

            Assert.IsType<NullReferenceException>(missingAttribute.InnerException);
            Assert.IsType<ArgumentException>(badNType.InnerException);
            Assert.IsType<FileNotFoundException>(missingFile.InnerException);
        }

        /// <summary>
        /// Parses one Plugin element straight through UTPluginModel.Parse and skips the file
        /// parser, giving the factory a model with only typeName and file changed.
        /// </summary>
        private static UTComponentModel Model(string typeName, string file)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(string.Format("<Plugin id='A' ntype='kService' typeName='{0}' file='{1}' auto_start='true' aliasInstance='a' />", typeName, file));
            UTPluginModel model = new UTPluginModel();
            model.Parse(document.DocumentElement);
            return model;
        }

        [Fact]
        public void FactoryLoadsByRootedPathOrByNameAndWrapsLoadErrors()
        {
            string rooted = Path.Combine(Helpers.Dir, "BrivaTec.Tests.dll");

            // The same type loads from a rooted path, from the relative path
            // plugins/BrivaTec.Tests.dll, from a simple assembly name and from a full display
            // name.
            Assert.Equal(typeof(EchoService).FullName, ComponentFactory.Create(Model(typeof(EchoService).FullName, rooted)).GetType().FullName);
            Assert.IsType<EchoService>(ComponentFactory.Create(Model(typeof(EchoService).FullName, "plugins/BrivaTec.Tests.dll")));
            Assert.IsType<EchoService>(ComponentFactory.Create(Model(typeof(EchoService).FullName, "BrivaTec.Tests")));
            Assert.IsType<EchoService>(ComponentFactory.Create(Model(typeof(EchoService).FullName, typeof(EchoService).Assembly.FullName)));
            // An assembly that loads but lacks the type gives null. An assembly that cannot load
            // throws ComponentCreateException, whose message names it.
            Assert.Null(ComponentFactory.Create(Model("BrivaTec.Tests.NoSuchType", "BrivaTec.Tests.dll")));
            ComponentCreateException error = Assert.Throws<ComponentCreateException>(() => ComponentFactory.Create(Model("T", "NoSuchAssembly.dll")));
            Assert.Contains("NoSuchAssembly", error.Message);
        }
    }
}
