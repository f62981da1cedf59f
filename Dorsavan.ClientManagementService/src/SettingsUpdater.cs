/*
 * Keeps the first client setting file in step with selected configuration properties and tells the
 * uploader when it changes. Start registers a change notifier filtered by
 * SETTING_REGEX_WITH_ENDPOINTS and hands its events to a delay job built with 5000 ms. The job's
 * Elapsed runs Update, which exports the matching properties, drops an empty endpoint entry, saves
 * the rest as XML and sends OperationEvent 3101. CloudSender.ReceiveEvent answers 3101 by
 * uploading the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using Dorsavan.AppLog;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using Dorsavan.SystemCommunication;
namespace Dorsavan.ClientManagementService
{
    public class SettingsUpdater : IDisposable
    {
        const int DELAY_DURATION = 5000;
        [Obsolete]
        const string SETTING_REGEX = @"^((configuration\.(cloud|licence|(common\.clientCommunicationType)))|(local\.common\.groupCode))";
        /// <summary>
        /// Matches by case-sensitive prefix: configuration.cloud, configuration.licence,
        /// configuration.common.clientCommunicationType,
        /// configuration.clientManagementService.endPoint# and local.common.groupCode. For example,
        /// configuration.common.other does not match.
        /// </summary>
        const string SETTING_REGEX_WITH_ENDPOINTS = @"^((configuration\.(cloud|licence|(common\.clientCommunicationType)|(clientManagementService\.endPoint#)))|(local\.common\.groupCode))";

        IConfigurationProvider _configuration;
        IConfigurationChangedNotifier _notifier;
        /// <summary>
        /// Built once here with 5000 ms; Dispose disposes it and sets the field to null.
        /// </summary>
        ConfigurationDelayedJob _delayer = new ConfigurationDelayedJob(DELAY_DURATION);

        public SettingsUpdater()
            : this(new Dorsavan.Configuration.Provider.ConfigurationProvider())
        { 
        }

        public SettingsUpdater(IConfigurationProvider configurationProvider)
        {
            _configuration = configurationProvider;
            _delayer.Elapsed += _delayer_Elapsed;
        }

        public void Start()
        {
            // Stopping first means a second Start replaces the old notifier instead of leaving two
            // subscribed.
            this.Stop();
            //configration変更通知receiverに登録
            _notifier = _configuration.ConfigurationPool.GetChangedNotifier(new Regex(SETTING_REGEX_WITH_ENDPOINTS));
            _notifier.ChangeEvent += _delayer.ConfigurationHandler;
        }

        public void Stop()
        {
            //configration変更通知receiver登録解除
            if (_notifier != null)
            {
                _notifier.Dispose();
                _notifier = null;
            }
            // Null after Dispose, so a second Dispose stops nothing.
            _delayer?.Stop();
        }

        /// <summary>
        /// Errors are logged and reported here rather than thrown out of the timer callback.
        /// </summary>
        void _delayer_Elapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                this.Update();
            }
            catch (Exception ex)
            {
                this.WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        public void Update()
        {
            //全ての設定=>エクスポート
            var settings = new List<ConfigurationProperty>(_configuration.ConfigurationPool.ExportToPropertyArray(new Regex(SETTING_REGEX_WITH_ENDPOINTS)));
            // SingleOrDefault throws if more than one endpoint property is exported.
            // Registry names come back in any case (Mono's in lower case).
            var endPointSetting = settings.SingleOrDefault(item => item.Name.StartsWith("configuration.clientManagementService.endPoint#", StringComparison.OrdinalIgnoreCase));
            // An endpoint property whose first value is null or empty is dropped, so it is never
            // written to the file.
            if (endPointSetting != null && string.IsNullOrEmpty(endPointSetting.Value[0]))
            {
                settings.Remove(endPointSetting);
                endPointSetting = null;
            }
            //変更が生じた場合... xml保存
            var paths = _configuration.Local.ClientManagementService.ClientSettingFileName.GetValue();
            // If there is no path or the first path is empty, nothing is saved and no 3101 event
            // is sent.
            if (paths.Length <= 0 || string.IsNullOrEmpty(paths[0]))
            {
                return;
            }
            // Only the first path is written, though CloudSender uploads every listed path.
            // CreateDirectory makes any missing parent folders and does nothing if they already
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(paths[0]));
            Configuration.Utils.SaveXmlFile(settings, paths[0]);

            //configfileに変更があったことを、受信者に通知する
            CommunicationFactory.SendEvent(new OperationEvent(3101));
        }

        /// <summary>
        /// ログを書く
        /// </summary>
        /// <param name="objParams"></param>
        public void WriteLog(params object[] objParams)
        {
            LogUtils.WriteLog(this.GetType().Name, objParams);
        }

        #region Dispose pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SettingsUpdater()
        {
            Dispose(false);
        }

        /// <summary>
        /// Stops, then disposes the delay job. Nulling it turns later Stop and Dispose calls into
        /// no-ops for it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Stop();
                if (_delayer != null)
                {
                    _delayer.Dispose();
                    _delayer = null;
                }
            }
        }
        #endregion
    }
}
