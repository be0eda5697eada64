/*
 * Configuration tests. The first test saves a new configuration while the restaurant runs and
 * checks two things: the next payment goes to the new server and terminal, and the file on disk
 * holds the new values. The second test builds configuration services over a bare front in a temp
 * folder and deletes files one by one to show the order of fallback.
 */
using System.IO;
using System.Linq;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Models;
using Plugin.App.Services.Configs;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog.Core;
using Xunit;

namespace Plugin.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void A_saved_configuration_is_the_one_the_next_payment_uses()
        {
            using var restaurant = new Restaurant();
            // A second terminal server that knows only TPN9; the saved configuration points at it.
            using var otherServer = Restaurant.StartServer("--terminal", "TPN9:KEY9");

            restaurant.Resolve<BaseConfigurationService<DejavooConfig>>().Save(new DejavooConfig
            {
                Server = otherServer.Url,
                Terminals = new[] { Restaurant.Terminal("TPN9", "KEY9", true) },
            });
            restaurant.Run("order 25", "pay 1");

            Assert.Equal("TPN9", Restaurant.CustomData(restaurant.Order(1).Payments.Single()).GetObjectFromJson<DejavooPayData>().CreateBody.Tpn);
            // The saved file sits in the restaurant's Configs folder under the name
            // dejavoo_config.xml.
            Assert.Contains("<Tpn>TPN9</Tpn>", File.ReadAllText(Path.Combine(restaurant.Configs, "dejavoo_config.xml")));
        }

        [Fact]
        public void Get_reads_the_config_file_else_the_base_file_else_the_default()
        {
            // A fresh, uniquely named folder, so no file from another run is read.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plugin-config-" + System.Guid.NewGuid())).FullName;
            IPluginIntegrationService front = new FrontHost.Front(directory, TextWriter.Null);
            // Each call builds a new service with a new cache, so every Get reads the files again
            // and no earlier result is reused.
            string Server() => new DejavooConfigurationService(front, new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))), Logger.None).Get().Server;
            File.WriteAllText(Path.Combine(directory, "base.dejavoo_config.xml"), "<DejavooConfig><Server>http://base</Server></DejavooConfig>");
            File.WriteAllText(Path.Combine(directory, "dejavoo_config.xml"), "<DejavooConfig><Server>http://config</Server></DejavooConfig>");

            // When both files exist, dejavoo_config.xml wins over base.dejavoo_config.xml.
            Assert.Equal("http://config", Server());
            File.Delete(Path.Combine(directory, "dejavoo_config.xml"));
            Assert.Equal("http://base", Server());
            File.Delete(Path.Combine(directory, "base.dejavoo_config.xml"));
            // With neither file present, the default server is used.
            Assert.Equal("https://api.spinpos.net", Server());
            // A non-recursive delete only works on an empty folder, and both files are gone by
            // now.
            Directory.Delete(directory);
        }
    }
}
