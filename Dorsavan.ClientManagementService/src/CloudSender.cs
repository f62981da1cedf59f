/*
 * Uploads the client setting XML files to the cloud in encrypted form and records when an upload
 * pass fully succeeded. Start subscribes this object to the event forwarder, then checks on a pool
 * thread whether any setting file was written after the stored success time; if one was,
 * SendSettings runs. SendSettings also runs on event 3101 and when the one-shot retry timer fires.
 * The stored time ties these paths together: SendSettings writes it and IsSettingSent parses it,
 * both in the same yyyy-MM-dd HH:mm:ss.fff invariant format.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Timers;
using System.Xml;
using Dorsavan.AppEvents;
using Dorsavan.AppLog;
using Dorsavan.Cloud;
using Dorsavan.Configuration;
using Dorsavan.Configuration.Provider;
using Dorsavan.Configuration.Security;
using Dorsavan.FileSystem;
using Dorsavan.SystemCommunication;
using Dorsavan.Utils;
using System.Xml.Serialization;
using Dorsavan.Constants;

namespace Dorsavan.ClientManagementService
{
    public class CloudSender: IEventReceiver, IDisposable
    {
        /// <summary>
        /// Retry timer with a period of 1 × 60 × 60 × 1000 = 3,600,000 ms; only SendSettings starts
        /// it.
        /// </summary>
        private Timer _sendSettingTimer = new System.Timers.Timer(TRY_SENDSETTING_INTERVAL); // 1 hour
        private IFileSystemProvider _fileSystem;
        private IConfigurationProvider _configuration;
        /// <summary>
        /// Created by the first SendSettings call and reused by every later pass.
        /// </summary>
        private CloudClient _client;
        #region constructor
        /// <summary>
        /// CloudSender constructor
        /// </summary>
        public CloudSender()
            : this(new Dorsavan.FileSystem.FileSystemProvider(), new Dorsavan.Configuration.Provider.ConfigurationProvider())
        {
        }
        /// <summary>
        /// CloudSender constructor
        /// </summary>
        public CloudSender(IFileSystemProvider fileSystemProvider, IConfigurationProvider configurationProvider)
        {
            _fileSystem = fileSystemProvider;
            _configuration = configurationProvider;
            // The timer fires once per start. Only a failed SendSettings restarts it, so retries
            // repeat hourly until a pass uploads with no file failing.
            _sendSettingTimer.AutoReset = false;
            _sendSettingTimer.Elapsed += new ElapsedEventHandler(_sendSettingTimer_Elapsed);
        }
        #endregion
        public void Start()
        {
            //イベント受信の登録
            CommunicationFactory.GetForwarder().AddSubscription(this);

            // Moves the check off the caller's thread, so Start returns before any file is read or
            // uploaded.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                CheckSettingSent();
            });
        }

        #region define
        const int TRY_SENDSETTING_INTERVAL = (1 * 60 * 60 * 1000); // 1 hour
        #endregion
        public void CheckSettingSent()
        {
            if (!IsSettingSent())
            {
                this.WriteLog("CheckSettingSent() setting not sent");
                SendSettings();
            }
        }
        public bool IsSettingSent()
        {
            // If the stored value is missing or does not match the format, TryParseExact leaves
            // DateTime.MinValue, so any existing file counts as unsent.
            var lastClientSettingSendTime = _configuration.AppData.ClientManagementService.LastSuccessSendSetting.GetValue();
            DateTime lastSuccessSendTimeInFile;
            DateTime.TryParseExact(lastClientSettingSendTime, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastSuccessSendTimeInFile);
            //前回送信時間がファイルの最終更新日より新しければ送信済なので、何もしない

            //configfile.xmlからそのパスを取得
            var filePaths = _configuration.Local.ClientManagementService.ClientSettingFileName.GetValue(); //送信するconfigfile.xmlのパス
            // With no configured path list it reports sent. Missing files are skipped below, so
            // only an existing file can make this return false.
            if (filePaths == null) return true;
            foreach (string filePath in filePaths)
            {
                if (_fileSystem.ExistsFile(filePath))
                {
                    var info = new FileInfo(filePath);
                    // Both times are local: LastWriteTime is local and the stored value comes from
                    // DateTime.Now. For example, a file written five minutes after the stored time
                    // returns false here.
                    if (info.LastWriteTime > lastSuccessSendTimeInFile)
                    {
                        this.WriteLog("IsSettingSent() this setting is new", filePath, "time", info.LastWriteTime);
                        return false;
                    }
                }
            }
            return true;
        }

        public void Stop()
        {
            _sendSettingTimer.Stop();
            //イベント受信の登録解除
            CommunicationFactory.GetForwarder().RemoveSubscription(this);

        }

        public void SendSettings()
        {
            this.WriteLog("SendSettings() start");
            if (_client == null) _client = new Dorsavan.Cloud.CloudClient(_configuration);

            var filePaths = _configuration.Local.ClientManagementService.ClientSettingFileName.GetValue(); //送信するconfigfile.xmlのパス
            // Unlike IsSettingSent, an empty or null list is an error here, and the exception
            // leaves this method. ReceiveEvent catches it, and the CheckSettingSent path only gets
            // here after an existing file was found.
            if (filePaths == null || filePaths.Length == 0) throw new Exception("Invalid setting configuration");
            this.WriteLog("SendSettings() foreach");
            var passwordManager = new Dorsavan.Configuration.Security.PasswordManager(_configuration);
            // One data password serves the whole pass and is disposed after every file has been
            // handled.
            using (var datapassword = passwordManager.GetDataPassword())
            {
                // The time is recorded only when a file uploaded and none failed. If any file
                // fails, or every file is missing, the timer is restarted.
                bool isSucceed = false;
                bool isFailed = false;
                foreach (string filePath in filePaths)
                {
                    // Each file has its own try, so a failing file does not stop the others; it
                    // only sets isFailed.
                    try
                    {
                        // A missing file counts as neither a success nor a failure.
                        if (!_fileSystem.ExistsFile(filePath))
                            continue;
                        this.WriteLog("SendSettings() file exists", filePath);
                        var data = _fileSystem.ReadAllText(filePath);
                        this.WriteLog("SendSettings() data readed");
                        var serializer = new XmlSerializer(typeof(XmlSetting));

                        XmlSetting xmlProp;
                        // DTD processing is prohibited and no resolver is set, so deserializing
                        // cannot pull in external entities.
                        using (XmlReader reader = XmlReader.Create(new StringReader(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            xmlProp = (XmlSetting)serializer.Deserialize(reader);
                        }
                        //passwordだけは暗号化したものを入れる。すなわち単方向暗号
                        var passwordData = xmlProp.Properties.Find((x) => x.Name == "local.common.unibase-0");
                        // The uploaded copy carries the Base64 of the PasswordManager hash in
                        // place of this property's value; the file on disk is not rewritten.
                        if (passwordData != null)
                        {
                            using (var hash = passwordManager.GetPasswordHash())
                            {
                                passwordData.Value = new string[] { Convert.ToBase64String(hash.Data) };
                            }
                        }


                        this.WriteLog("xml properties (count ", xmlProp.Properties.Count, ")");
                        //クライアント情報（Setting）を暗号化して送信
                        using (var serialized = new MemoryStream())
                        using (var secretcontent = new MemoryStream())
                        {
                            serializer.Serialize(serialized, xmlProp);
                            // Each stream is rewound after it is written, because the next step
                            // reads it from the start: DataToNetSequence reads serialized, and
                            // PutSetting reads secretcontent.
                            serialized.Position = 0;
                            NetUtils.DataToNetSequence(serialized, secretcontent, datapassword);

                            secretcontent.Position = 0;
                            this.WriteLog("SendSettings() data serialized");
                            // The upload name is the file name plus .zip, so configfile.xml is
                            // sent as configfile.xml.zip.
                            _client.PutSetting(secretcontent, string.Format("{0}.zip",Path.GetFileName(filePath))); //データ送信
                        }
                        isSucceed = true;
                        this.WriteLog("SendSettings() data sent");
                    }
                    catch (Exception ex)
                    {
                        isFailed = true;
                        this.WriteLog("Exception", ex);
                        //ECLのためにここで集合トラップを投げる
                        AppLogClient.QuickSendException(ex,
                        new Property("SettingFile", filePath),
                        new Property("SerializedFile", string.Format("{0}.zip", Path.GetFileName(filePath))));
                    }
                }
                // Example: with two files, one uploaded and one throwing, both flags are true, so
                // no time is stored and the timer restarts. The next pass sends both files again.
                if (isSucceed && !isFailed)
                {
                    _configuration.AppData.ClientManagementService.LastSuccessSendSetting.SetValue(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                }
                else //途中で送れなかったデータがあるなら、タイマースタート
                {
                    // Stopping before starting makes the full interval count from now, even if the
                    // timer was already running.
                    _sendSettingTimer.Stop();
                    _sendSettingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. Because AutoReset is false, it fires again only if this pass
        /// restarts the timer.
        /// </summary>
        private void _sendSettingTimer_Elapsed(object sender, ElapsedEventArgs args)
        {
            //送信
            SendSettings();
        }

        /// <summary>
        /// ログを書く
        /// </summary>
        /// <param name="objParams"></param>
        public void WriteLog(params object[] objParams)
        {
            Dorsavan.Constants.LogUtils.WriteLog(this.GetType().Name, objParams);
        }

        #region IEventReceiver メンバ

        public void ReceiveEvent(OperationEvent operationEvent)
        {
            try
            {
                switch (operationEvent.Id)
                {
                    // 3101 is the event SettingsUpdater.Update sends after it rewrites the setting
                    // file.
                    case 3101:
                        this.SendSettings();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported here instead of being thrown back into the
                // forwarder.
                this.WriteLog(ex);
                AppLogClient.QuickSendException(ex);
            }
        }

        #endregion


        public void CancelSubscription()
        {
            //自分のためのファイル。コンソールにログを吐く
            this.WriteLog("ClientManagementWindowsService.CancelSubscription() start");
        }


        #region Dispose pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CloudSender()
        {
            Dispose(false);
        }

        /// <summary>
        /// Cleanup happens only when disposing is true: Stop stops the timer and unsubscribes. The
        /// finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Stop();
            }
        }

        #endregion
    }
}
