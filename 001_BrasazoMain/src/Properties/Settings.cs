/*
 * Exposes read-only application settings that pick the program's server address, a development
 * switch and the Kafka brokers, each read from the config file or else taken from its attribute's
 * default.
 */
namespace Brasazo.Main.Properties {
    
    
    /// <summary>
    ///   Application settings, read from BrasazoApp.exe.config (App.config); the update agent reads
    ///   the same section. Written by hand in the designer's shape: an SDK build runs no generator.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that reads from several threads are
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DevMode {
            get {
                // Application-scoped, so it has no setter; GarmetiaUtil.url reads it on each call
                // to choose between the two server addresses.
                return ((bool)(this["DevMode"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8084")]
        public string GarmetiaServiceUrl {
            get {
                // Both server addresses default to the same value, so without a config entry
                // DevMode true or false reaches the same server.
                return ((string)(this["GarmetiaServiceUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8084")]
        public string GarmetiaServiceUrlLocal {
            get {
                return ((string)(this["GarmetiaServiceUrlLocal"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost:9092")]
        public string KafkaServers {
            get {
                return ((string)(this["KafkaServers"]));
            }
        }
    }
}
