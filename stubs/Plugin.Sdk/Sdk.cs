// Stand-in of the maker's plug-in SDK: the contracts a plug-in implements (IFrontPlugin, handlers,
// constants), the [Precreation] mark, JSON helpers and the XML configuration service base.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Reflection;
using System.Xml.Serialization;
using Autofac;
using LazyCache;
using Newtonsoft.Json;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>The plug-in's own part of the start: its registrations, log tags, run and stop.</summary>
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        string IikoUserPin { get; }
        string ReleaseVersion { get; }
        string ProjectName { get; }
    }

    /// <summary>A class the SDK creates when the container is built and disposes with it.</summary>
    public interface IHandler : IDisposable
    {
    }
}

namespace Plugin.Sdk.Attributes
{
    /// <summary>The class is created right after the container is built, not on first use.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);

        public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's types that load; types whose base or field types are missing at run time
        /// (under Mono, WPF's) are left out.
        /// </summary>
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            return Array.FindAll(types, type => type != null && Loads(type));
        }

        private static bool Loads(Type type)
        {
            try
            {
                // Checking an interface makes the runtime lay the type out, which fails for such types.
                _ = typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Reads the plug-in's XML config from the front's configs folder: ConfigFileName, else
    /// BaseConfigFileName, else the default; the result is cached until the next Save.
    /// </summary>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;
        private readonly string _cacheKey = "Configuration " + typeof(T).FullName;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract string BaseConfigFileName { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        public T Get() => _appCache.GetOrAdd(_cacheKey, Read);

        public void Save(T config)
        {
            using (var stream = File.Create(GetPath(ConfigFileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }

            _appCache.Remove(_cacheKey);
            _logger.Information("Configuration {File} saved.", ConfigFileName);
        }

        private T Read()
        {
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName })
            {
                var path = GetPath(fileName);
                if (File.Exists(path))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }

            _logger.Warning("No configuration file {File}; the default configuration is used.", ConfigFileName);
            return GetDefaultConfig();
        }

        private string GetPath(string fileName) => Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);
    }
}
