/*
 * Tests library, controller and service loading inside a real ASP.NET host. Each test fills the
 * tables it needs, builds a fresh application folder, and creates a host domain there. Calls to
 * Runner cross into that domain, and Runner sets a request context before each factory call.
 * Results come back as plain values, such as whether an assembly is loaded. The folder is deleted
 * when the test instance is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using Xunit;

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    /// <summary>
    /// Runs the factories inside an ASP.NET host domain, where HttpContext.Current.Server.MapPath works.
    /// </summary>
    public class Runner : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the host domain, not the test domain, because the call is marshalled into the
        /// domain that created this Runner.
        /// </summary>
        public bool Loaded(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name);
        }

        public void RegisterLibraries()
        {
            Context();
            LibraryFactory.Instance.RegisterLibrariesToSystem("Libraries");
        }

        public void LoadController(string url)
        {
            Context();
            LibraryFactory.Instance.LoadLibrariesFromControllerName(url);
        }

        public string[] Routes()
        {
            Context();
            RouteCollection routes = new RouteCollection();
            ServiceFactory.Instance.RegisterServiceToSystem(routes);
            // ServiceType is read by reflection, so each registered route must have that property.
            // Each route becomes "type url service-type" text.
            return routes.OfType<Route>().Select(r => r.GetType().FullName + " " + r.Url + " " + r.GetType().GetProperty("ServiceType").GetValue(r)).ToArray();
        }

        private static void Context()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
        }
    }

    public class PluginTests : IDisposable
    {
        private const string Plugin = "Mono.Tasklets";
        /// <summary>
        /// A framework assembly the host does not load by itself. Loaded can only turn true through
        /// the code under test.
        /// </summary>
        private static readonly string PluginFile = "/usr/lib/mono/4.5/" + Plugin + ".dll";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string appDir = Path.Combine(Path.GetTempPath(), "plugintests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(appDir))
                Directory.Delete(appDir, true);
        }

        /// <summary>
        /// A host over a fresh application folder: bin holds the test output, web.config the test's configuration.
        /// </summary>
        private Runner Host()
        {
            // CreateApplicationHost loads Runner from the application's bin, so the whole test
            // output is copied there first.
            string bin = Directory.CreateDirectory(Path.Combine(appDir, "bin")).FullName;
            Directory.CreateDirectory(Path.Combine(appDir, "Libraries"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(appDir, "web.config"));
            return (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", appDir);
        }

        [Fact]
        public void RegisterLibrariesWritesAndLoadsEachLibrary()
        {
            // SLIBRARY holds the library bytes. RegisterLibraries must write them to
            // Libraries/<name>.dll and load that file.
            Fixture.Sql("DELETE FROM SLIBRARY WHERE LibraryName = @p0; INSERT INTO SLIBRARY VALUES (@p0, @p1)", Plugin, File.ReadAllBytes(PluginFile));
            Runner runner = Host();
            Assert.False(runner.Loaded(Plugin));
            runner.RegisterLibraries();
            Assert.Equal(File.ReadAllBytes(PluginFile), File.ReadAllBytes(Path.Combine(appDir, "Libraries", Plugin + ".dll")));
            Assert.True(runner.Loaded(Plugin));
        }

        [Fact]
        public void LoadLibrariesFromControllerNameLoadsTheControllersPlugin()
        {
            Fixture.Sql("DELETE FROM SCTRLREGISTER WHERE Name = @p0; INSERT INTO SCTRLREGISTER VALUES (@p0, @p1)", "plugintest", Plugin);
            // The plugin is already in bin before the host exists, so only the controller lookup
            // decides whether it loads.
            File.Copy(PluginFile, Path.Combine(Directory.CreateDirectory(Path.Combine(appDir, "bin")).FullName, Plugin + ".dll"));
            Runner runner = Host();
            // "host" alone must load nothing. "host/plugintest/index" selects plugintest, which
            // SCTRLREGISTER maps to the plugin.
            runner.LoadController("host");
            Assert.False(runner.Loaded(Plugin));
            runner.LoadController("host/plugintest/index");
            Assert.True(runner.Loaded(Plugin));
        }

        [Fact]
        public void RegisterServiceToSystemRoutesFoundServicesOnly()
        {
            // Both rows name Runner's class. Only the row whose assembly exists may get a route,
            // named ServiceRouteName + ".svc" with a catch-all path.
            Fixture.Sql("DELETE FROM SSERVICE WHERE ServiceRouteName LIKE 'plugintest%'; INSERT INTO SSERVICE VALUES (@p0, @p1, @p2), (@p3, @p1, @p4)",
                "plugintest", typeof(Runner).FullName, typeof(Runner).Assembly.GetName().Name, "plugintestmissing", "No.Such.Assembly");
            string[] routes = Host().Routes();
            Assert.Contains("System.ServiceModel.Activation.ServiceRoute plugintest.svc/{*pathInfo} " + typeof(Runner).FullName, routes);
            Assert.DoesNotContain(routes, r => r.Contains("plugintestmissing"));
        }

        [Fact]
        public void LoadStoreReturnsRowsOrTheUnknownName()
        {
            Fixture.Sql("DELETE FROM SCTRLREGISTER WHERE Name LIKE 'plugintest%'; INSERT INTO SCTRLREGISTER VALUES ('plugintest.a', 'A'), ('plugintest.b', 'B')");
            // The stored query receives the first array entry as @p0.
            Fixture.Sql("DELETE FROM SSTORE WHERE StoreName = @p0; INSERT INTO SSTORE VALUES (@p0, @p1)", "plugintest", "SELECT Name, Plugin FROM SCTRLREGISTER WHERE Name = @p0");
            string error = null;
            var rows = StoreFactory.Instance.LoadStore("plugintest", new object[] { "plugintest.b" }, "token", ref error).ToList();
            Assert.True(string.IsNullOrEmpty(error), error);
            Assert.Equal("B", Assert.Single(rows)["Plugin"]);
            // An unknown store gives no rows and an error naming it. The error variable is reused
            // from the first call.
            var none = StoreFactory.Instance.LoadStore("plugintest.none", new object[0], "token", ref error);
            Assert.Empty(none);
            Assert.Contains("plugintest.none", error);
        }
    }
}
