/*
 * Supplies the data manager's three schedule strings: when to create a package, when to send
 * packages, and CreatePackagePeriod. Each is a string item built on first read and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_DataManager
    {
        public StringItem TriggerCronCreatePackage
        {
            get
            {
                if (_triggerCronCreatePackage == null)
                {
                    // The minute and hour fields hold random(…) tokens (minute 0 to 59, hour 7 to
                    // 8), so the default names no fixed time; this class only stores the text.
                    _triggerCronCreatePackage = new StringItem(_configuration, "configuration.dataManager.triggerCronCreatePackage", "0 random(0,59) random(7,8) * * ? *");
                }
                return _triggerCronCreatePackage;
            }
        }
        StringItem _triggerCronCreatePackage;

        public StringItem TriggerCronSendPackage
        {
            get
            {
                if (_triggerCronSendPackage == null)
                {
                    // Same default as Configuration_Data2Db.TriggerCronWaData: second 0 of every
                    // fifth minute.
                    _triggerCronSendPackage = new StringItem(_configuration, "configuration.dataManager.triggerCronSendPackage", "0 0/5 * * * ? *");
                }
                return _triggerCronSendPackage;
            }
        }
        StringItem _triggerCronSendPackage;

        public StringItem CreatePackagePeriod
        {
            get
            {
                if (_createPackagePeriod == null)
                {
                    // Though named a period, its default is cron-style: second 0 of minute 0 every
                    // hour, e.g. 10:00:00 and 11:00:00.
                    _createPackagePeriod = new StringItem(_configuration, "configuration.dataManager.createPackagePeriod", "0 0 * * * ? *");
                }
                return _createPackagePeriod;
            }
        }
        StringItem _createPackagePeriod;

    private IConfigurationProvider _configuration;

    public Configuration_DataManager(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}
