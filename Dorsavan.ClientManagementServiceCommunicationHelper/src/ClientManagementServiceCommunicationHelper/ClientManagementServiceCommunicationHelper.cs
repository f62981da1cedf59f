/*
 * Connects a workstation client to a management server over WCF net.tcp, sets up and rotates a
 * shared password with it, and uses that password to upload data, download an installer file and
 * fetch configuration. Each public operation gets its own channel factory from
 * CreateCommunicationChanel, which tries the configured endpoints in order and returns the first
 * one that accepts a connection. The shared password is kept in AppData configuration as a base64
 * string. NewComunicationSecurity creates it when none exists, ChangeCommunicationSecurity
 * replaces it, and the other operations read it to compute an integrity value. Every server reply
 * is judged by its "Stat" property, where only "0" means success.
 */
using Dorsavan.AppEvents;
using Dorsavan.ClientManagementService;
using Dorsavan.Configuration.Computer;
using Dorsavan.Configuration.Provider;
using Dorsavan.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace Dorsavan.ClientManagementServiceCommunicationHelper
{
  public class ClientManagementServiceCommunicationHelper
  {
    /// <summary>
    /// Chunk size in bytes for split uploads and for each piece requested in the installer
    /// download.
    /// </summary>
    private const int DATA_SIZE = 4096;
    /// <summary>
    /// Static, so NewComunicationSecurity is serialized across all instances in the process, not
    /// just within one object.
    /// </summary>
    static object _synchro = new object();
    protected IConfigurationProvider _configurationProvider;
    /// <summary>
    /// Full endpoint URIs, tried in list order by CreateCommunicationChanel; the first reachable
    /// one is used.
    /// </summary>
    protected List<string> _endPointAddresses;

    /// <summary>
    /// Uses a new ConfigurationProvider, so endpoints, password and certificate all come from the
    /// default configuration.
    /// </summary>
    public ClientManagementServiceCommunicationHelper()
      : this(new ConfigurationProvider())
    {
    }

    public ClientManagementServiceCommunicationHelper(IConfigurationProvider configurationProvider)
    {
      _configurationProvider = configurationProvider;
      // Configured entries may be bare host names or host:port; EndpointsFromServers turns them
      // into full URIs.
      var endPointAddresses = this._configurationProvider.Configuration.ClientManagementService.EndPoint.GetValue();

      // A missing endpoint setting makes construction fail here rather than at the first call.
      if (endPointAddresses == null)
      {
        throw new System.NullReferenceException();
      }

      _endPointAddresses = EndpointsFromServers(endPointAddresses);
    }

    private static List<string> EndpointsFromServers(IEnumerable<string> servers)
    {
      var endPoints = new List<string>(servers);
      for (int i = 0; i < endPoints.Count; i++)
      {
        // Any colon counts as a port already being present, so the default port is appended only
        // to entries that contain no colon.
        if (!endPoints[i].Contains(":"))
        {
          endPoints[i] += ":" + Constants.ClientManagementService.PORT;
        }
        endPoints[i] = "net.tcp://" + endPoints[i] + "/wcfService";
        WriteLog("pathsToServer", endPoints[i]);
      }
      return endPoints;
    }

    /// <summary>
    /// Takes the address as given, as a full endpoint URI; unlike the configuration path, it adds
    /// no scheme, port or path. Password and certificate still come from a new default
    /// ConfigurationProvider.
    /// </summary>
    public ClientManagementServiceCommunicationHelper(string pathToServer)
    {
      _configurationProvider = new ConfigurationProvider();
      _endPointAddresses = new List<string>(1);
      _endPointAddresses.Add(pathToServer);
    }

    /// <summary>
    /// Like the single-address constructor, uses each address as given, in the given order.
    /// </summary>
    public ClientManagementServiceCommunicationHelper(IEnumerable<string> pathsToServer)
    {
      _configurationProvider = new ConfigurationProvider();
      _endPointAddresses = new List<string>(pathsToServer);
    }

    /// <summary>
    /// Sets up the first shared password with the server. Returns the illegal-value code when a
    /// password is already stored, 22 when the reply lacks a "Stat" of "0", and 0 on success. The
    /// password is 16 random bytes, RSA-encrypted with the server certificate key, and is saved
    /// locally only after the server accepts it, so a failed exchange leaves no stored password and
    /// the call can be repeated.
    /// </summary>
    public int NewComunicationSecurity()
    {
      // The lock spans the check for an existing password through saving the new one, so two
      // concurrent calls in this process cannot both pass the empty check.
      lock (_synchro)
      {
        int result = 1;
        string encryptedResult = String.Empty;
        string oldPassword = GetPasswordFromRegistry();
        if (oldPassword != String.Empty)
        {
          return (int)Enums.ResponceCodeEnum.ERR_SMS_PASSWORD_ILLEGAL_VALUE; // toto znamená, že existuje password v registry
        }
        else
        {
          var param = new Parameter();
          // The certificate's public key encrypts the raw password bytes, while the base64 form of
          // the same bytes is what gets stored locally.
          var serverPublicKey = GetCertFromRegistry();
          var passwordBytes = GenerateRandomPasswordToByteArray();
          var passwordb64 = Convert.ToBase64String(passwordBytes);
          encryptedResult = Security.RSA.EncryptStringToStringB64(passwordBytes, serverPublicKey);
          param.AddProperty(new Property("String1", encryptedResult));
          param.AddProperty(new Property("Int1", "1"));
          var workstation = new Workstation(_configurationProvider);
          using (var comChanel = CreateCommunicationChanel())
          {
            var serverService = comChanel.CreateChannel();
            serverService.NewComunicationSecurity(workstation, ref param);
            // The service fills its reply into the same Parameter passed by ref, so the status is
            // read back from param.
            Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
            if (status == null || status.Value != "0")
            {
              // When the server reports an exception type, it is logged before the failure code is
              // returned.
              Property exceptionType = param.PropertyCollection.Find(x => x.Name == "ExcType");
              if (exceptionType != null)
              {
                WriteLog(exceptionType.Value);
              }
              return 22;
            }
            else
            {
              SavePasswordToRegistry(passwordb64);
              result = 0;
            }
          }

          return result;
        }
      }
    }

    /// <summary>
    /// Rotates the shared password. Returns 20 if none is stored, 22 if the server does not report
    /// "Stat" "0", and otherwise 0 after saving the new one. The request carries a hash over the
    /// timestamp text followed by the old password, plus the new password encrypted under a key
    /// derived from the old one. Unlike NewComunicationSecurity, it does not take the static lock.
    /// </summary>
    public int ChangeCommunicationSecurity(DateTime dateTime)
    {
      int result = 0;
      // The invariant culture makes this text independent of the local culture; the same string is
      // both sent as "String1" and hashed below.
      string datetimeString = dateTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
      string oldPassword = GetPasswordFromRegistry();
      if (oldPassword == String.Empty)
      {
        return 20;
      }
      // Example: for timestamp text T and stored password P, the value is base64(SHA-256(UTF-8 of
      // T followed by P)), so 32 hash bytes give 44 base64 characters.
      string datetimeHashStr = Security.Hash.SHA256StringToStringB64(datetimeString + oldPassword);
      string newPasswordStr = GenerateRandomPasswordToString();
      // The Rijndael key and IV both come from PBKDF2 over the old password with this fixed salt;
      // see Security.AES.
      string newPasswordEnc = Security.AES.EncryptStringToStringB64<RijndaelManaged>(newPasswordStr, oldPassword, "alpskaStolniSul");
      var param = new Parameter();
      param.AddProperty(new Property("String1", datetimeString));
      param.AddProperty(new Property("String2", datetimeHashStr));
      param.AddProperty(new Property("String3", newPasswordEnc));
      param.AddProperty(new Property("Int1", "1"));
      var workstation = new Workstation(_configurationProvider);
      using (var comChanel = CreateCommunicationChanel())
      {
        var serverService = comChanel.CreateChannel();
        serverService.ChangeCommunicationSecurity(workstation, ref param);
        Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
        if (status == null || status.Value != "0")
        {
          return 22;
        }
        else
        {
          // The new password is saved only after success, and as the base64 string, the same form
          // NewComunicationSecurity stores.
          SavePasswordToRegistry(newPasswordStr);
        }
      }
      return result;
    }

    /// <summary>
    /// Makes no server call. Returns 20 when no password is stored; otherwise adds "ProtVers" "1"
    /// to the caller's Parameter and returns 0.
    /// </summary>
    public int CheckVersion(Workstation workstation, ref Parameter param)
    {
      int result = 0;

      string password = GetPasswordFromRegistry();
      if (password == String.Empty)
      {
        return 20;
      }

      param.AddProperty(new Property("ProtVers", "1"));
      return result;
    }

    /// <summary>
    /// Sends the buffer in one request when sendAll is true, otherwise in DATA_SIZE pieces, each
    /// over a new channel. Returns 0 on success, or 1 from the first failing piece, after which no
    /// further pieces are sent. With sendAll false, an empty buffer sends nothing and returns 0.
    /// </summary>
    public int StoreWaData(byte[] waData, bool sendAll)
    {
      int result = 0;
      if (sendAll)
      {
        result = StoreWaData_internal(0, waData.Length, waData.Length, waData);
      }
      else
      {
        var size = DATA_SIZE;
        int totalSize = waData.Length;
        // Example with 10000 bytes: pieces at offsets 0, 4096 and 8192, with sizes 4096, 4096 and
        // 1808, each labelled with the total 10000.
        for (int totalPosition = 0; totalPosition < totalSize; totalPosition += size)
        {
          var count = totalSize - totalPosition;
          if (count > size)
          {
            count = size;
          }

          var dataPart = new byte[count];
          Array.Copy(waData, totalPosition, dataPart, 0, count);
          result = StoreWaData_internal(totalPosition, count, totalSize, dataPart);
          if (result != 0)
          {
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Sends one piece with its offset ("Int1"), length ("Int2"), total size ("Int3") and an
    /// integrity value; returns 1 if the reply lacks "Stat" "0".
    /// </summary>
    private int StoreWaData_internal(int offset, int dataSize, int totalFileSize, byte[] waDataPart)
    {
      int result = 0;

      using (var comChanel = CreateCommunicationChanel())
      {
        var serverService = comChanel.CreateChannel();
        Workstation workstation = new Workstation(_configurationProvider);
        Parameter param = new Parameter();

        param.AddProperty(new Property("Int1", offset.ToString()));
        param.AddProperty(new Property("Int2", dataSize.ToString()));
        param.AddProperty(new Property("Int3", totalFileSize.ToString()));

        string passwordb64 = GetPasswordFromRegistry();
        // The stored base64 password is decoded to raw bytes here, whereas StoreAppData_internal
        // and GetSetting pass the string form to GetIntegrity.
        byte[] passwordBytes = Convert.FromBase64String(passwordb64);

        // GetIntegrity receives param holding the three size properties but not yet "Inte", which
        // is added only afterwards.
        var integrity = CommunicationIntegrity.GetIntegrity(passwordBytes, waDataPart, workstation, param);
        param.AddProperty(new Property("Inte", integrity));
        serverService.StoreWaData(workstation, ref param, waDataPart);
        Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
        if (status == null || status.Value != "0")
        {
          result = 1;
        }
      }
      return result;
    }

    /// <summary>
    /// Uses the same chunking as StoreWaData but sends through StoreAppData_internal; a failing
    /// piece makes it return 1 at once.
    /// </summary>
    public int StoreAppData(byte[] zipFilePart, bool sendAll)
    {
      int result = 0;
      if (sendAll)
      {
        result = StoreAppData_internal(0, zipFilePart.Length, zipFilePart.Length, zipFilePart);
      }
      else
      {
        var size = DATA_SIZE;
        int totalSize = zipFilePart.Length;
        for (int totalPosition = 0; totalPosition < totalSize; totalPosition += size)
        {
          var count = totalSize - totalPosition;
          if (count > size)
          {
            count = size;
          }

          var dataPart = new byte[count];
          Array.Copy(zipFilePart, totalPosition, dataPart, 0, count);
          result = StoreAppData_internal(totalPosition, count, totalSize, dataPart);
          if (result != 0) { return result; }
        }
      }
      return result;
    }

    /// <summary>
    /// Uses the same request layout as StoreWaData_internal, except that the integrity value is
    /// computed from the password string instead of its decoded bytes.
    /// </summary>
    private int StoreAppData_internal(int offset, int dataSize, int totalFileSize, byte[] zipFilePart)
    {
      int result = 0;

      using (var comChanel = CreateCommunicationChanel())
      {
        var serverService = comChanel.CreateChannel();
        Workstation workstation = new Workstation(_configurationProvider);
        Parameter param = new Parameter();

        param.AddProperty(new Property("Int1", offset.ToString()));
        param.AddProperty(new Property("Int2", dataSize.ToString()));
        param.AddProperty(new Property("Int3", totalFileSize.ToString()));

        var integrity = CommunicationIntegrity.GetIntegrity(GetPasswordFromRegistry(), zipFilePart, workstation, param);
        param.AddProperty(new Property("Inte", integrity));
        serverService.StoreAppData(workstation, ref param, zipFilePart);
        Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
        if (status == null || status.Value != "0")
        {
          result = 1;
        }
      }
      return result;
    }


    /// <summary>
    /// Downloads the installer identified by guid in DATA_SIZE requests. Returns 0 with the
    /// assembled bytes, or 1 with msiFile null if any request fails. The first reply gives the
    /// total size in "Int3", and each reply's "Int2" gives the bytes in its part; that count, not
    /// DATA_SIZE, advances the position. Example: a 9000-byte file arrives at positions 0, 4096 and
    /// 8192, the last part holding 808 bytes.
    /// </summary>
    public int GetMsiFile(string guid, out byte[] msiFile)
    {
      var size = DATA_SIZE;

      byte[] part;
      int fileSize;
      int res = 0;
      int position = 0;
      Workstation workstation = new Workstation(_configurationProvider);
      Parameter param = new Parameter();
      param.AddProperty(new Property("String1", guid));
      param.AddProperty(new Property("Int1", position.ToString()));
      param.AddProperty(new Property("Int2", size.ToString()));
      // Only this first request uses the overload that also reads the total size.
      res = GetMsiFileInternal(workstation, ref param, out fileSize, out part);
      if (res == 0)
      {
        msiFile = new byte[fileSize];
        // Because param is passed by ref, "Int2" here is the value from the server's reply.
        int partSize = GetPropertyValueInt(param, "Int2");
        Array.Copy(part, 0, msiFile, position, partSize);
        position = partSize;
        // Later requests reuse the same workstation and Parameter, adding the guid, position and
        // requested size again before each call.
        while (position < fileSize)
        {
          param.AddProperty(new Property("String1", guid));
          param.AddProperty(new Property("Int1", position.ToString()));
          param.AddProperty(new Property("Int2", size.ToString()));
          res = GetMsiFileInternal(workstation, ref param, out part);
          if (res == 0)
          {
            partSize = GetPropertyValueInt(param, "Int2");
            Array.Copy(part, 0, msiFile, position, partSize);
            position += partSize;
          }
          else
          {
            msiFile = null;
            break;
          }
        }
      }
      else
      {
        msiFile = null;
      }

      return res;
    }

    /// Umožňuje používat WCFParam parametr "fileSize". Pozor! Standardní metoda nemá.
    private int GetMsiFileInternal(Workstation workstation, ref Parameter param, out int fileSize, out byte[] msiPart)
    {
      // fileSize stays 0 unless the request succeeds and the reply carries "Int3".
      fileSize = 0;
      int res = GetMsiFileInternal(workstation, ref param, out msiPart);
      if (res == 0)
      {
        Property fileSizeProperty = param.PropertyCollection.Find(x => x.Name == "Int3");
        if (fileSizeProperty != null)
        {
          fileSize = Convert.ToInt32(fileSizeProperty.Value);
        }
      }

      return res;
    }

    /// <summary>
    /// Performs one download request and returns 0 only when the reply's "Stat" is "0". A missing
    /// or different status, or any exception from the service call, yields 1 with msiPart null.
    /// Exceptions are logged locally and sent through AppLog. Failures in CreateCommunicationChanel
    /// happen before the try and reach the caller.
    /// </summary>
    private int GetMsiFileInternal(Workstation workstation, ref Parameter param, out byte[] msiPart)
    {
      using (var comChanel = CreateCommunicationChanel())
      {
        var serverService = comChanel.CreateChannel();
        try
        {
          serverService.GetMsiFile(workstation, ref param, out msiPart);
          Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
          if (status == null)
          {
            msiPart = null;
            return 1;
          }
          if (status.Value != "0")
          {
            msiPart = null;
            return 1;
          }
          return 0;
        }
        catch (Exception exception)
        {
          WriteLog(exception);
          AppLog.AppLogClient.QuickSendException(exception);
          msiPart = null;
          return 1;
        }
      }
    }

    /// <summary>
    /// Fetches configuration property sets for the given category over one channel. Returns 0 if
    /// the reply's "Stat" is "0" and 1 otherwise; configuration holds whatever the service
    /// returned, even when the status failed.
    /// </summary>
    public int GetSetting(string categoryId, out Dorsavan.Configuration.ConfigurationPropertySet[] configuration)
    {
      WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() start");
      int result = 0;
      using (var comChanel = CreateCommunicationChanel())
      {
        WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() create channel");
        var serverService = comChanel.CreateChannel();

        WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() init params");
        Workstation workstation = new Workstation(_configurationProvider);
        Parameter param = new Parameter();
        param.AddProperty(new Property("CateIdVers", categoryId));

        string password = GetPasswordFromRegistry();
        // There is no payload to cover, so null is passed as the data; the cast selects the
        // byte-array overload.
        var integrity = CommunicationIntegrity.GetIntegrity(password, (byte[])null, workstation, param);
        param.AddProperty(new Property("Inte", integrity));

        WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() GetSetting");
        serverService.GetSetting(workstation, ref param, out configuration);

        WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() check status");
        Property status = param.PropertyCollection.Find(x => x.Name == "Stat");
        if (status == null || status.Value != "0")
        {
          WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() status failed");
          result = 1;
        }
      }
      WriteLog("ClientManagementServiceCommunicationHelper.GetSetting() end");
      return result;
    }

    /// <summary>
    /// Public and static so that the static EndpointsFromServers can log; every entry is tagged
    /// with this class name.
    /// </summary>
    public static void WriteLog(params object[] objParams)
    {
      LogUtils.WriteLog("ClientManagementServiceCommunicationHelper", objParams);
    }

    /// <summary>
    /// Returns the stored base64 password; callers treat an empty string as meaning no password has
    /// been set up yet.
    /// </summary>
    private string GetPasswordFromRegistry()
    {
      return _configurationProvider.AppData.ClientManagementService.Password.GetValue();
    }

    /// <summary>
    /// Decodes the base64 certificate held in Local configuration and returns its public key, which
    /// encrypts the initial password.
    /// </summary>
    private AsymmetricAlgorithm GetCertFromRegistry()
    {
      string base64Cert = _configurationProvider.Local.ClientManagementService.CommunicationSecurityClientCert.GetValue();
      var certBytes = Convert.FromBase64String(base64Cert);
      var cert = new X509Certificate2(certBytes);
      return cert.PublicKey.Key;
    }

    private void SavePasswordToRegistry(string password)
    {
      _configurationProvider.AppData.ClientManagementService.Password.SetValue(password);
    }

    /// <summary>
    /// Takes 16 bytes from the cryptographic random generator; their base64 form is 24 characters.
    /// </summary>
    private byte[] GenerateRandomPasswordToByteArray()
    {
      RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
      byte[] randBytes = new byte[16];
      rngCsp.GetBytes(randBytes);
      return randBytes;
    }

    private string GenerateRandomPasswordToString()
    {
      byte[] password = GenerateRandomPasswordToByteArray();
      return Convert.ToBase64String(password);
    }

    /// <summary>
    /// Builds a net.tcp binding with a 20-second receive timeout and returns a ChannelFactory for
    /// the first endpoint, in list order, where a test channel opens. Only CommunicationException
    /// and UriFormatException move on to the next endpoint; any other exception propagates at once.
    /// If no endpoint opens, it throws with the last failure as the inner exception, which is null
    /// for an empty list. Callers create their own channel from the returned factory.
    /// </summary>
    private ChannelFactory<IWcfServer> CreateCommunicationChanel()
    {
      var binding = new NetTcpBinding();
      binding.TransactionFlow = false;
      binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
      binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
      // With SecurityMode.None, the transport protection level and credential type set above do
      // not take effect.
      binding.Security.Mode = SecurityMode.None;
      binding.ReceiveTimeout = new TimeSpan(0, 0, 20);

      // Mono's transaction-flow element leaves an ambient transaction on the threads that use the
      // channel, which later database connections would join; there the binding goes without it.
      Binding channelBinding = binding;
      if (Dorsavan.Constants.Wcf.WcfObject.IsMono)
      {
        var customBinding = new CustomBinding(binding);
        customBinding.Elements.Remove<TransactionFlowBindingElement>();
        channelBinding = customBinding;
      }

      Exception lastException = null;

      foreach (var endpointAdress in _endPointAddresses)
      {
        try
        {
          // Opening a test channel is what detects an unreachable endpoint; creating the factory
          // alone does not connect.
          var myChannelFactory = new ChannelFactory<IWcfServer>(channelBinding, new EndpointAddress(endpointAdress));
          IWcfServer channel = myChannelFactory.CreateChannel();
          ((IChannel)channel).Open();
          return myChannelFactory;
        }
        catch (System.ServiceModel.CommunicationException exception)
        {
          lastException = exception;
        }
        catch (UriFormatException exception)
        {
          lastException = exception;
        }
      }

      throw new Exception("Žádný endpoint není dostupný.", lastException);
    }

    #region EVENTTRACKING
    /// <summary>
    /// Returns the named property as an int, or 0 when it is missing, empty or not a valid Int32;
    /// conversion failures are logged.
    /// </summary>
    private int GetPropertyValueInt(Parameter param, string name)
    {
      var val = GetPropertyValueString(param, name);
      if (string.IsNullOrEmpty(val))
      {
        return 0;
      }
      try
      {
        return System.Convert.ToInt32(val);
      }
      catch (System.Exception exception)
      {
        WriteLog(exception);
        return 0;
      }
    }

    /// <summary>
    /// Returns the named property's value, or an empty string when param is null or the property is
    /// not found.
    /// </summary>
    private string GetPropertyValueString(Parameter param, string name)
    {
      if (param == null)
      {
        return string.Empty;
      }
      var prop = param.PropertyCollection.Get(name);
      if (prop == null)
      {
        return string.Empty;
      }
      return prop.Value;
    }
    #endregion
  }
}
