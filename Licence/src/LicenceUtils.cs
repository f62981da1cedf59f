/*
 * Reads the stored licence number (Base64 UTF-8 in configuration) and an install date, then uses
 * LicenceNumber and InstallInfo to derive the expiration date, LicenceState and validity. A static
 * cache keeps the validity result for an hour. The path is IsLicenceValidCached, then
 * ValidateCache, then RegenerateCache, which on its first run also subscribes to configuration and
 * registry changes. Those change sources feed a delayed job that regenerates the cache. A second
 * group of methods calls the licensing web service. It turns status -1 and -2 and communication
 * failures into LicensingConnectionException, and other non-zero statuses into plain Exception
 * with translated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using Microsoft.Win32;
using Dorsavan.Configuration.Provider;
using System.Globalization;
using RegistryUtils;
using System.Security.Principal;
using System.ServiceModel;
using Licence.LicensingReference;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dorsavan.Installation;
using Licence.Remote;
using Dorsavan.Configuration;

namespace Licence
{
    public class LicenceUtils
    {
        #region cache
        /// <summary>
        /// RegenerateCache sets the next expiry to the current time plus this interval, so a
        /// successful result is reused for an hour unless a change notification regenerates it
        /// sooner.
        /// </summary>
        const int ISLICENCEVALID_CACHE_INTERVAL = 3600000; //1 hour

        const int ISLICENCEVALID_CACHE_REGENERATE_DELAY = 5000; //5 seconds - cooldown after change notification - the time is reseted after change is noticed again during this interval

        /// <summary>
        /// This pattern is anchored at the start and the dot is escaped, so it matches
        /// configuration keys under "configuration.licence".
        /// </summary>
        const string ISLICENCEVALID_CACHE_REGENERATE_CONFIGURATION = @"^configuration\.licence";
        /// <summary>
        /// SetNotifier picks this path or the Wow6432Node variant below, depending on IsProcess64b.
        /// </summary>
        const string ISLICENCEVALID_CACHE_REGENERATE_REGISTRY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SSW";
        const string ISLICENCEVALID_CACHE_REGENERATE_REGISTRY64 = @"Wow6432Node\SOFTWARE\Microsoft\Windows\CurrentVersion\SSW";

        /// <summary>
        /// Starting at DateTime.MinValue makes the first ValidateCache call regenerate.
        /// InvalidateCache puts the value back to this to force a refresh.
        /// </summary>
        static DateTime _isLicenceValid_expireTime = DateTime.MinValue;
        /// <summary>
        /// This stays false until a regeneration succeeds. IsLicenceValidCached also resets it to
        /// false whenever regeneration throws.
        /// </summary>
        static bool _isLicenceValid = false;
        /// <summary>
        /// These three are created together in SetNotifier. A non-null _isLicenceValid_delayer is
        /// what stops them from being created a second time.
        /// </summary>
        static Dorsavan.Configuration.IConfigurationChangedNotifier _isLicenceValid_changeNotifier = null;
        static RegistryMonitor _isLicenceValid_registryMonitor = null;
        static Dorsavan.Configuration.ConfigurationDelayedJob _isLicenceValid_delayer = null;

        /// <summary>
        /// Every configuration read and write in this class goes through this public static
        /// provider. That includes the licence number, the InstallTime backup and TryRegisterAgain.
        /// </summary>
        public static Dorsavan.Configuration.Provider.IConfigurationProvider Configuration = new Dorsavan.Configuration.Provider.ConfigurationProvider();

        public string LicenceNumberString { get; set; }

        public string ProductInstallDate { get; set; }

        public string LicenceEnterDate { get; set; }

        public string PreviousLicenceNumberDate { get; set; }

        /// <summary>
        /// This value is computed on each get and marked XmlIgnore so XML serialization skips it.
        /// It calls GetLicenceInfo, so an unparsable LicenceNumberString makes the getter throw.
        /// </summary>
        [XmlIgnore]
        public string LicenceCheckpointDate
        {
            get
            {
                // Trial licences count from ProductInstallDate; any other type counts from
                // LicenceEnterDate.
                bool isTrial = GetLicenceInfo(LicenceNumberString, ProductInstallDate).LicenceType == LicenceType.TRIAL;
                if(!isTrial)
                    return LicenceEnterDate;
                return ProductInstallDate;
            }
        }

        /// <summary>
        /// The constructor fills only these two properties. It throws DataNotFoundException when no
        /// licence number is stored. For a non-trial licence, ProductInstallDate receives the enter
        /// date, as GetProductInstallDateFromRegistry(string) decides.
        /// </summary>
        public LicenceUtils()
        {
            LicenceNumberString = GetLicenceNumberFromRegistry();
            ProductInstallDate = GetProductInstallDateFromRegistry(LicenceNumberString);
        }

        /// <summary>
        /// Returns the last computed validity. If regeneration throws (no licence stored, a bad
        /// format), the licence counts as not valid and the expiry stamp is left unchanged, so the
        /// next call tries again.
        /// </summary>
        public static bool IsLicenceValidCached()
        {           
            try
            {
                IsLicenceValid_ValidateCache();
            }
            catch
            {
                _isLicenceValid = false;
            }
            return _isLicenceValid;
        }

        static void IsLicenceValid_ValidateCache()
        {
            // The comparison is strict, so the cache is rebuilt only once the current time has
            // passed the stamp.
            if (DateTime.Now > _isLicenceValid_expireTime)
            {
                IsLicenceValid_RegenerateCache();
            }
        }

        static void IsLicenceValid_InvalidateCache()
        {
            _isLicenceValid_expireTime = DateTime.MinValue;
        }

        static void IsLicenceValid_RegenerateCache()
        {
            // The notifier is hooked before the licence is read. Change subscriptions therefore
            // exist even when GetLicenceInfo below throws, and a later licence change can still
            // trigger a regeneration.
            IsLicenceValid_SetNotifier();
            // GetLicenceInfo throws for an unparsable number and for a missing stored number. An
            // expired licence returns normally with IsValid false.
            _isLicenceValid = LicenceUtils.GetLicenceInfo().IsValid;
            // The stamp advances only after a successful read, so a throw above leaves the old
            // stamp and the next call retries.
            _isLicenceValid_expireTime = DateTime.Now.AddMilliseconds(ISLICENCEVALID_CACHE_INTERVAL);
        }

        static void IsLicenceValid_SetNotifier()
        {
            if(_isLicenceValid_delayer != null)
                return;
            _isLicenceValid_delayer = new ConfigurationDelayedJob(ISLICENCEVALID_CACHE_REGENERATE_DELAY);
            _isLicenceValid_delayer.Elapsed += new System.Timers.ElapsedEventHandler(_isLicenceValid_delayer_Elapsed);
            
            // Matching configuration changes go to the delayer's ConfigurationHandler.
            // Configuration and registry changes both end in the same delayed job, so a burst of
            // changes leads to one regeneration.
            _isLicenceValid_changeNotifier = Configuration.ConfigurationPool.GetChangedNotifier(new Regex(ISLICENCEVALID_CACHE_REGENERATE_CONFIGURATION));
            _isLicenceValid_changeNotifier.ChangeEvent += _isLicenceValid_delayer.ConfigurationHandler;

            // The notify filter below watches the whole subtree, for both key and value changes.
            _isLicenceValid_registryMonitor = new RegistryMonitor(RegistryHive.LocalMachine, IsProcess64b() ? ISLICENCEVALID_CACHE_REGENERATE_REGISTRY64 : ISLICENCEVALID_CACHE_REGENERATE_REGISTRY);
            _isLicenceValid_registryMonitor.Recursive = true;
            _isLicenceValid_registryMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
            _isLicenceValid_registryMonitor.RegChanged += delegate(object sender, EventArgs e) { _isLicenceValid_delayer.Run();  };
        }

        /// <summary>
        /// When the delay has passed, this rebuilds the cached result and a new expiry stamp. It
        /// calls RegenerateCache directly, outside the try/catch in IsLicenceValidCached.
        /// </summary>
        static void _isLicenceValid_delayer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            IsLicenceValid_RegenerateCache();
        }

        #endregion cache

        #region check licences
        #region checks
        /// <summary>
        /// Both values come from the stores, so this throws DataNotFoundException when no licence
        /// number has been saved.
        /// </summary>
        public static LicenceInfo GetLicenceInfo()
        {
            var licenceNumberString = GetLicenceNumberFromRegistry();
            var productInstallDate = GetProductInstallDateFromRegistry(licenceNumberString);
            return GetLicenceInfo(licenceNumberString, productInstallDate);
        }
        
        public static LicenceInfo GetLicenceInfo(string licenceNumberString, string productInstallDate)
        {
            var lI = new LicenceInfo();
            // Only INVALID_FORMAT aborts. An EXPIRED number still yields a full LicenceInfo, with
            // IsValid false.
            var lN = LicenceUtils.CheckLicenceNumber(licenceNumberString, productInstallDate);

            if(lN == LicenceNumberState.INVALID_FORMAT)
            {
                throw new Exception(string.Format("LicenceNumberState is {0}.",lN.ToString()));
            }

            var ln = new LicenceNumber(licenceNumberString);

            lI.LicenceState = LicenceUtils.DetermineLicenceState(licenceNumberString, productInstallDate);
            lI.LicenceType = ln.LicenceType;
            lI.LicenceNumber = ln.LicenceNumberString;
            lI.ComputersCount = ln.ComputersCount;
            // Taking .Date drops any time part, so LicenceValidity below is a whole number of
            // days.
            lI.LicenceExpiration  = LicenceUtils.GetLicenceExpiration(licenceNumberString, productInstallDate).Date;
            // The result is the days left until expiry. For example, an expiration ten days after
            // today gives 10 days, and one from yesterday gives -1 day.
            lI.LicenceValidity = lI.LicenceExpiration.Date - DateTime.Now.Date;
            lI.IsRegistered = false;
            // A licence that expires today still counts as valid, because CheckLicenceNumber
            // treats only dates before today as EXPIRED.
            lI.IsValid = lN == LicenceNumberState.VALID;

            return lI;
        }

        /// <summary>
        /// The install date is looked up for the given number, so a non-trial number is dated from
        /// its enter date.
        /// </summary>
        public static LicenceNumberState CheckLicenceNumber(string licenceNumberString)
        {
            string productInstallDate = GetProductInstallDateFromRegistry(licenceNumberString);
            return CheckLicenceNumber(licenceNumberString, productInstallDate);
        }

        public static LicenceNumberState CheckLicenceNumber()
        {
            var licenceNumberString = GetLicenceNumberFromRegistry();
            var productInstallDate = GetProductInstallDateFromRegistry(licenceNumberString);
            return CheckLicenceNumber(licenceNumberString, productInstallDate);
        }

        /// <summary>
        /// The check has two stages: first the number must parse, then its expiration must be
        /// computable and not before today.
        /// </summary>
        public static LicenceNumberState CheckLicenceNumber(string licenceNumberString, string productInstallDate)
        {
            try
            {
                // The object is built only as a format test. Any exception it throws is reported
                // as INVALID_FORMAT.
                new LicenceNumber(licenceNumberString);
            }
            catch
            {
                return  LicenceNumberState.INVALID_FORMAT;
            } 
            try
            {
                // An exception here also counts as INVALID_FORMAT. For example, DateTime.Parse can
                // throw on a null or unparsable install date.
                var expiration = LicenceUtils.GetLicenceExpiration(licenceNumberString, productInstallDate);

                if(expiration < DateTime.Today)
                {
                    return  LicenceNumberState.EXPIRED;
                }
            }
            catch
            {
                return  LicenceNumberState.INVALID_FORMAT;
            }

            return LicenceNumberState.VALID;
        }

        /// <summary>
        /// There are three ways to derive the expiration. A type-A number carries its own date.
        /// SALES gets 30 days from the install date. Every other type adds the validity period in
        /// the number to the install date.
        /// </summary>
        public static DateTime GetLicenceExpiration(string licenceNumberString, string productInstallDate)
        {
            var licence = new LicenceNumber(licenceNumberString);
            // This branch returns before productInstallDate is read, so the install date may be
            // null here.
            if(licence.IsExpirationTypeA)
            {
                return licence.Expiration;
            }
            if(licence.LicenceType == LicenceType.SALES)
            {
                // Invariant-culture parsing matches the
                // DateTime.Now.ToString(CultureInfo.InvariantCulture) fallback written by
                // GetProductInstallDateFromRegistry().
                DateTime ipIO = DateTime.Parse(productInstallDate, CultureInfo.InvariantCulture);
                DateTime instO = ipIO.Date;
                // The time of day is dropped first. An install at 14:30 on day D expires at
                // midnight starting day D+30.
                return instO.AddDays(30);
            }
            else
            {
                DateTime iI0 = DateTime.Parse(productInstallDate, CultureInfo.InvariantCulture);
                DateTime install = iI0.Date;

                // Years are added first, then months, then days. Adding months clamps to the end
                // of a shorter month, so an install on the 31st plus one month lands on that
                // month's last day before the days are added.
                DateTime inst0 = install.AddYears((int)licence.ValidityYears);
                return inst0.AddMonths((int)licence.ValidityMonths).AddDays(licence.ValidityDays);
            }
        }

        /// <summary>
        /// This relies on GetLicenceExpiration, so it throws on an unparsable number or install
        /// date, unlike CheckLicenceNumber.
        /// </summary>
        public static LicenceState DetermineLicenceState(string licenceNumberString, string productInstallDate)
        {
            var lic = new LicenceNumber(licenceNumberString);
            DateTime expiration = LicenceUtils.GetLicenceExpiration(licenceNumberString, productInstallDate);

            if(expiration < DateTime.Today)
            {
                if(lic.LicenceType == LicenceType.TRIAL)
                    return LicenceState.EXPIRED_TRIAL;
                if(lic.LicenceType == LicenceType.SALES)
                    return LicenceState.EXPIRED_SALES;
                if(lic.LicenceType == LicenceType.FULL || lic.LicenceType == LicenceType.UPGRADE)
                    return LicenceState.EXPIRED_FULL;
            }
            else
            {
                if(lic.LicenceType == LicenceType.TRIAL)
                    return LicenceState.TRIAL;
                if(lic.LicenceType == LicenceType.SALES)
                    return LicenceState.SALES;
                if(lic.LicenceType == LicenceType.FULL || lic.LicenceType == LicenceType.UPGRADE)
                {
                    // A FULL or UPGRADE licence that is still valid becomes EXPIRED_MINUS_30 when
                    // fewer than 30 days remain. Expiry 29 days ahead gives EXPIRED_MINUS_30;
                    // exactly 30 days ahead gives FULL.
                    if(expiration < DateTime.Today.AddDays(30))
                        return LicenceState.EXPIRED_MINUS_30;
                    else
                        return LicenceState.FULL;
                }
            }

            // This is reached only when LicenceType holds a value other than the four named
            // members, since both branches cover all four.
            throw new NotSupportedException();
        }
        #endregion checks
        #region licence data getters
        /// <summary>
        /// The value is read through the configuration provider, not directly from the registry. It
        /// is stored as Base64 of UTF-8 text, the reverse of the encoding in SaveNewLicenceNumber.
        /// </summary>
        public static string GetLicenceNumberFromRegistry()
        {
            var s = Configuration.Configuration.Licence.LicenceNumber.GetValue();
            // Only null is rejected here. An empty string passes and decodes to an empty licence
            // number, which then fails later as INVALID_FORMAT.
            if(s == null)
                throw new Dorsavan.Constants.DataNotFoundException("Licence number was not found.");

            // Convert.FromBase64String throws FormatException if the stored value is not valid
            // Base64.
            s = Encoding.UTF8.GetString(Convert.FromBase64String(s));
            return s;
        }
        #endregion licence data getters
        #region licence data setters
        /// <summary>
        /// By default, the permanent InstallInfo record is updated as well.
        /// </summary>
        public static void SaveNewLicenceNumber(string licenceNumberString)
        {
            SaveNewLicenceNumber(licenceNumberString, true);
        }
        public static void SaveNewLicenceNumber(string licenceNumberString, bool updatePermanentInstallInfo)
        {
            // Parsing first means an invalid number throws before anything is written. The stored
            // text is the parsed object's LicenceNumberString, not the raw argument.
            var licence = new LicenceNumber(licenceNumberString);
            var licenceString = Convert.ToBase64String(Encoding.UTF8.GetBytes(licence.LicenceNumberString));

            // This writes directly under HKEY_LOCAL_MACHINE\SOFTWARE, which normally needs
            // administrative rights. The value name is fixed as "licenceNumber-0".
            using(var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TALDERIA\OptimUser\configuration\licence"))
            {
                key.SetValue("licenceNumber-0", licenceString, RegistryValueKind.String);
            }

            // UpdatePermanentInstallInfo reads the number back through
            // GetLicenceNumberFromRegistry rather than using the argument.
            if(updatePermanentInstallInfo)
                UpdatePermanentInstallInfo();
        }

        public static void UpdatePermanentInstallInfo()
        {
            // This throws DataNotFoundException when no licence number is stored, before
            // InstallInfo is touched.
            var licence = GetLicenceNumberFromRegistry();
            var info = InstallInfo.GetInstallInfo();
            // When no InstallInfo exists yet, one is created from the first-install date. That
            // date may be the configuration backup or the current time.
            if(info == null)
            {
                var iDS = GetProductInstallDateFromRegistry();
                info = new InstallInfo(iDS);
            }            
            info.UpdateLicense(licence);
        }
        #endregion licence data setters

        /// <summary>
        /// Gets the product install date.
        /// </summary>
        /// <returns>DateTime in invariant culture format.</returns>
        public static string GetProductInstallDateFromRegistry(string licenceNumberString)
        {
            // The first-install date is the default. It is also what the licence type is judged
            // against below.
            string instalationDate = GetProductInstallDateFromRegistry();
            var info = InstallInfo.GetInstallInfo(licenceNumberString, instalationDate);
            try
            {
                // For any type other than TRIAL, the date returned is when the licence was
                // entered. Non-trial expirations are therefore counted from entry, and trial ones
                // from first install.
                var licInfo = GetLicenceInfo(licenceNumberString, info.FirstInstallDateStr);
                if( licInfo.LicenceType != LicenceType.TRIAL )
                {
                    instalationDate = info.EnterDateStr;
                }
            }
            catch
            {}// just keep inst. date, no need to check is it right licence
            return instalationDate;
        }
        /// <summary>
        /// Dates are tried in order: the InstallInfo first-install date, then the configuration
        /// InstallTime, then the current time.
        /// </summary>
        public static string GetProductInstallDateFromRegistry()
        {
            var info = Dorsavan.Installation.InstallInfo.GetInstallInfo();
            if(info != null)
                return info.FirstInstallDateStr;

            //backup - just in case it did not get propagated to InstallInfo
            var instalationDate = Configuration.Local.Setup.InstallTime.GetValue();
            if( string.IsNullOrEmpty(instalationDate) )
            {
                // With no stored date, each call returns the moment of the call. A trial measured
                // from it therefore never appears to age.
                instalationDate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            }
            return instalationDate;
        }
        #endregion check licences

        #region license web server functions

        /// <summary>
        /// The callers treat -1 and -2 as server or communication errors
        /// (LicensingConnectionException). Any other non-zero code means the request was refused.
        /// </summary>
        const int STATUS_EXCEPTION = -1;
        const int STATUS_NOT_SPECIFIED = -2;
        const int STATUS_OK = 0;
        const int STATUS_LICENSE_NOT_FOUND = 55010;
        const int STATUS_LICENSE_IS_NOT_SALES = 51006;
        const int STATUS_LICENSE_NOT_ACTIVE = 55001;
        const int STATUS_CONTACTINFO_MISSING_DATA = 53001;
        const int STATUS_SUBJECT_INFO_MISSING = 52002;
        
        public static string Activate(string salesLicenceNumber, string email)
        {
          return Activate(salesLicenceNumber, email, null, null);
        }

        public static string Activate(string salesLicenceNumber, string email, string nameSurname, string company)
        {
            // InstallID and FirstInstallDate from the stored install record identify this
            // installation to the server.
            Dorsavan.Installation.InstallInfo info = Dorsavan.Installation.InstallInfo.GetInstallInfo();
            LicenseActivationRequest request = new LicenseActivationRequest
                      {
                          License = salesLicenceNumber,
                          Email = email,
                          InstallID = info.InstallID,
                          InstallTime = info.FirstInstallDate
                      };

            LicenseActivationResponse response;
            LicensingClient cli;
            // Both client creation and the call are wrapped. Any exception, for example a missing
            // endpoint configuration or a network failure, surfaces as
            // LicensingConnectionException.
            try
            {
                cli = new LicensingClient();
                response = cli.Activate(request);
            }
            catch(Exception e)
            {
                throw new LicensingConnectionException("Communication with licensing server failed.", e);
            }

            // On success, the number returned by the server is recorded in InstallInfo and
            // returned to the caller.
            if(response.Status == STATUS_OK)
            {
                info.UpdateLicense(response.License);
                return response.License;
            }

            if(response.Status == STATUS_NOT_SPECIFIED || response.Status == STATUS_EXCEPTION)
            {
                throw new LicensingConnectionException(string.Format("Licensing server error: {0}", TranslateStatusCode(response.Status, response.Info)));
            }

            // A refusal carries the translated text. For example, status 55010 gives "License not
            // found.".
            throw new Exception(TranslateStatusCode(response.Status, response.Info));
            
        }

        public static string RenewalFreeLicence(string salesLicenceNumber, string email)
        {
          return RenewalFreeLicence(salesLicenceNumber, email, null, null);
        }

        /// <summary>
        /// This follows the same steps and error mapping as Activate, but calls the
        /// RenewalFreeLicence operation.
        /// </summary>
        public static string RenewalFreeLicence(string salesLicenceNumber, string email, string nameSurname, string company)
        {
            Dorsavan.Installation.InstallInfo info = Dorsavan.Installation.InstallInfo.GetInstallInfo();
            RenewalFreeLicenceRequest request = new RenewalFreeLicenceRequest
                      {
                          License = salesLicenceNumber,
                          Email = email,
                          InstallID = info.InstallID,
                          InstallTime = info.FirstInstallDate
                      };

            RenewalFreeLicenceResponse response;
            LicensingClient cli;
            try
            {
                cli = new LicensingClient();
                response = cli.RenewalFreeLicence(request);
            }
            catch(Exception e)
            {
                throw new LicensingConnectionException("Communication with licensing server failed.", e);
            }

            if(response.Status == STATUS_OK)
            {
                info.UpdateLicense(response.License);
                return response.License;
            }

            if(response.Status == STATUS_NOT_SPECIFIED || response.Status == STATUS_EXCEPTION)
            {
                throw new LicensingConnectionException(string.Format("Licensing server error: {0}", TranslateStatusCode(response.Status, response.Info)));
            }

            throw new Exception(TranslateStatusCode(response.Status, response.Info));
        }

        /// <summary>
        /// The int is cast to InstallationStatus without a range check. 0 to 3 are the named
        /// values, and other ints pass through unchanged.
        /// </summary>
        public static void SendInstallationInformation(int status)
        {
            // This throws DataNotFoundException when no licence is stored. It uses the
            // first-install date, not the enter date.
            Dorsavan.Installation.InstallInfo info = Dorsavan.Installation.InstallInfo.GetInstallInfo(GetLicenceNumberFromRegistry(), GetProductInstallDateFromRegistry());

            InstallationInformationRequest request = new InstallationInformationRequest
            {
                InstallationStatus = (InstallationStatus)status,
                License = info.LastLicenseNumber,
                InstallID = info.InstallID,
                InstallTime = info.FirstInstallDate
            };

            InstallationInformationResponse response;

            LicensingClient cli;
            try
            {
                cli = CreateLicensingClient();
                response = cli.InstallationEnded(request);
            }
            catch (Exception e)
            {
                throw new LicensingConnectionException("Communication with licensing server failed.", e);
            }


            if(response.Status == STATUS_OK)
            {
                // The sent flag is set only on STATUS_OK. Every failure path throws before
                // reaching it.
                InstallInfo.IsInstallationInfoSent = true;
                return;
            }

            if(response.Status == STATUS_NOT_SPECIFIED || response.Status == STATUS_EXCEPTION)
            {
                throw new LicensingConnectionException(string.Format("Licensing server error: {0}", TranslateStatusCode(response.Status, response.Info)));
            }

            throw new Exception(TranslateStatusCode(response.Status, response.Info));
        }

        public static void Register(string email)
        {
            Dorsavan.Installation.InstallInfo info = Dorsavan.Installation.InstallInfo.GetInstallInfo(GetLicenceNumberFromRegistry(), GetProductInstallDateFromRegistry());
            // InstallationOnly is always true here, and the licence sent is the one recorded last
            // in InstallInfo.
            LicenseRegistrationRequest request = new LicenseRegistrationRequest
                      {
                          License = info.LastLicenseNumber,
                          Email = email,
                          InstallID = info.InstallID,
                          InstallTime = info.FirstInstallDate,
                          InstallationOnly = true
                      };

            LicenseRegistrationResponse response;

            LicensingClient cli;
            try
            {
                cli = CreateLicensingClient();
                response = cli.Register(request);
            }
            catch (Exception e)
            {
                throw new LicensingConnectionException("Communication with licensing server failed.", e);
            }


            if(response.Status == STATUS_OK)
            {
                InstallInfo.IsRegistered = true;
                Configuration.Local.Setup.TryRegisterAgain.SetValue(false);
                return;
            }

            // Any non-OK status marks registration for a retry. A communication failure throws in
            // the catch above before this line, so it leaves TryRegisterAgain unchanged.
            Configuration.Local.Setup.TryRegisterAgain.SetValue(true);

            if (response.Status == STATUS_EXCEPTION || response.Status == STATUS_NOT_SPECIFIED)
            {
                throw new LicensingConnectionException(string.Format("Licensing server error: {0}", TranslateStatusCode(response.Status, response.Info)));
            }

            throw new Exception(TranslateStatusCode(response.Status, response.Info));
        }

        /// <summary>
        /// Only the STATUS_EXCEPTION message has a {0} placeholder. The server's Info text is
        /// ignored for all other codes.
        /// </summary>
        static readonly List<KeyValuePair<int, string>> _statusCodeMessages = new List<KeyValuePair<int, string>>(new[]
                                                                               {
                                                                                   new KeyValuePair<int, string>(STATUS_OK, "Ok."),
                                                                                   new KeyValuePair<int, string>(STATUS_EXCEPTION, "Unexpected exception occured:\n{0}"),
                                                                                   new KeyValuePair<int, string>(STATUS_NOT_SPECIFIED, "Response status not specified."),
                                                                                   new KeyValuePair<int, string>(STATUS_LICENSE_NOT_FOUND, "License not found."),
                                                                                   new KeyValuePair<int, string>(STATUS_LICENSE_IS_NOT_SALES, "License is not SALES type."),
                                                                                   new KeyValuePair<int, string>(STATUS_LICENSE_NOT_ACTIVE, "License is not active."),
                                                                                   new KeyValuePair<int, string>(STATUS_CONTACTINFO_MISSING_DATA, "Missing ContactInfo data."),
                                                                                   new KeyValuePair<int, string>(STATUS_SUBJECT_INFO_MISSING, "Missing SubjectInfo.")
                                                                               });

        const string _statusCodeNotFoundMessage = "Status code not found: {0}.";

        /// <summary>
        /// This returns the identifier that every service request sends as InstallID.
        /// </summary>
        public static string GetInstallId()
        {
            InstallInfo info = InstallInfo.GetInstallInfo();
            return info.InstallID;
        }

        private static string TranslateStatusCode(int status)
        {
            return TranslateStatusCode(status, string.Empty);
        }

        /// <summary>
        /// The list is searched linearly for the code. For example, -1 with info "timeout" gives
        /// "Unexpected exception occured:\ntimeout", and an unknown code 12345 gives "Status code
        /// not found: 12345.".
        /// </summary>
        private static string TranslateStatusCode(int status, string info)
        {
            int index = _statusCodeMessages.FindIndex(p => status == p.Key);

            if (index < 0)
            {
                return string.Format(_statusCodeNotFoundMessage, status);
            }

            return string.Format(_statusCodeMessages[index].Value, info);
        }

        /// <summary>
        /// The client takes its endpoint from the application's configuration file, under the
        /// contract name "LicensingReference.ILicensing".
        /// </summary>
        private static LicensingClient CreateLicensingClient()
        {
            return new LicensingClient();
        }

        /// <summary>
        /// Test if is this proces 32b or 64b.
        /// </summary>
        /// <returns></returns>
        private static bool IsProcess64b()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            return IntPtr.Size == 8;
        }

        #endregion license web server functions

    }
}
