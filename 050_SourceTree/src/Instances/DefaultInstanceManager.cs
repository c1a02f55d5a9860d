/*
 * At construction, chooses whether the application runs as a single instance or allows several,
 * based on the RunMultipleInstances setting, and forwards activation and shutdown calls to the
 * chosen instance object. The choice is read once, so changing the setting later does not affect
 * an existing manager. Handlers attached with InitializeInstance receive calls from other
 * launches. DeactivateInstance detaches the same handler and disposes the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SourceTree.Configuration;
using SourceTree.Properties;
using SourceTree.Utils;

namespace SourceTree.Instances
{
    [Export(typeof(IInstanceManager))]
    public class DefaultInstanceManager : IInstanceManager
    {
        private static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(DefaultInstanceManager));

        private IInstance _instance;

        [ImportingConstructor]
        public DefaultInstanceManager(IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            if (ConfigurationManager.GetSettingValue("RunMultipleInstances", false))
            {
                Logger.Debug("Start MultiInstance");
                _instance = new MultiInstance();
            }
            else
            {
                Logger.Debug("Start SingleInstance");
                _instance = new SingleInstance();
            }
        }

        public IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// On first read, a new GUID string is created and saved at once, so later reads and later
        /// runs get the same value.
        /// </summary>
        public string AnonymousId
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Default.AnonymousID))
                {
                    Settings.Default.AnonymousID = Guid.NewGuid().ToString();
                    ConfigurationManager.SaveSettings();
                }

                return Settings.Default.AnonymousID;
            }
        }

        public bool StartNewInstance => _instance.IsFirstInstance;

        public void InitializeInstance(System.EventHandler<IInstanceCallEventArgs> handler)
        {
            _instance.SingleInstanceCalled += handler;
        }

        public void ActivateInstance()
        {
            _instance.CallFirstInstance(new List<string>() { InstanceCommands.InstanceActivateCommand });
        }

        public void ActivateInstance(IEnumerable<string> commands)
        {
            _instance.CallFirstInstance(commands);
        }

        /// <summary>
        /// A second call finds the field null, logs and returns. The handler is removed only when
        /// this process is the first instance, but the instance is disposed in either case.
        /// </summary>
        public void DeactivateInstance(System.EventHandler<IInstanceCallEventArgs> handler)
        {
            if (_instance == null)
            {
                Logger.Debug("Attempting to deinitialize uninitialized instance.");
                return;
            }

            if (_instance.IsFirstInstance)
            {
                _instance.SingleInstanceCalled -= handler;
            }

            _instance.Dispose();
            _instance = null;
        }

        public string InstanceId => _instance.Id;
    }
}
