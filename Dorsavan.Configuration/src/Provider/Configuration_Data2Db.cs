/*
 * Holds the two schedule strings for the Data2Db component, one for WaData and one for AppData,
 * each created on first read and cached.
 */
namespace Dorsavan.Configuration.Provider
{
    public class Configuration_Data2Db
    {
        public StringItem TriggerCronWaData
        {
            get
            {
                if (_triggerCronWaData == null)
                {
                    // In the seven-field Quartz cron layout (seconds first, year last) this
                    // default fires at second 0 of every fifth minute, e.g. 10:00:00, 10:05:00,
                    // 10:10:00.
                    _triggerCronWaData = new StringItem(_configuration, "configuration.data2Db.triggerCronWaData", "0 0/5 * * * ? *");
                }
                return _triggerCronWaData;
            }
        }
        StringItem _triggerCronWaData;

        public StringItem TriggerCronAppData
        {
            get
            {
                if (_triggerCronAppData == null)
                {
                    // Same layout: second 0 of minute 5 every hour, e.g. 10:05:00 and 11:05:00, so
                    // it fires once an hour where the WaData default fires twelve times.
                    _triggerCronAppData = new StringItem(_configuration, "configuration.data2Db.triggerCronAppData", "0 5 * * * ? *");
                }
                return _triggerCronAppData;
            }
        }
        StringItem _triggerCronAppData;

    private IConfigurationProvider _configuration;

    public Configuration_Data2Db(IConfigurationProvider configuration)
    {
        _configuration = configuration;
    }
}
}
