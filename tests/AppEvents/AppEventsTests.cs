using System;
using System.Globalization;
using System.Linq;
using Dorsavan.AppEvents;
using Dorsavan.Constants;
using Xunit;

namespace Dorsavan.Tests.AppEvents
{
    public class AppEventsTests
    {
        private static AppEvent CreateEvent()
        {
            var appEvent = new AppEvent(AppEventType.Wa, (int)TimestampId.USER_LOGON, null,
                new Property("Time", new DateTime(2024, 1, 5, 13, 7, 9, 42)),
                new Property("Cp.UserName", "jan"));
            appEvent.Nr = 7;
            appEvent.DataIntegrity = new byte[] { 1, 2, 3 };
            return appEvent;
        }

        [Fact]
        public void EventsAndCollectionsRoundTripThroughTheLogFileXml()
        {
            AppEvent appEvent = CreateEvent();
            string xml = Dorsavan.AppEvents.Utils.SerializeAppEvent(appEvent);
            Assert.StartsWith("<EC>", xml);
            AppEvent read = Dorsavan.AppEvents.Utils.DeserializeAppEvent(xml);
            Assert.Equal(AppEventType.Wa, read.Type);
            Assert.Equal(1000, read.Id);
            Assert.Equal(7, read.Nr);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.DataIntegrity);
            Assert.Equal(new DateTime(2024, 1, 5, 13, 7, 9, 42), read.GetTime());
            Assert.Equal("jan", read.GetUserName());

            var collection = new AppEventCollection();
            collection.Events.Add(appEvent);
            collection.Events.Add(new AppEvent(AppEventType.Process, 1, null));
            collection.Workstation = new Dorsavan.Configuration.Computer.Workstation { WorkstationCode = "WS-1", WorkstationName = "office" };
            AppEventCollection readCollection = Dorsavan.AppEvents.Utils.DeserializeAppEvents(Dorsavan.AppEvents.Utils.SerializeAppEvents(collection));
            Assert.Equal(2, readCollection.Events.Count);
            Assert.Equal(AppEventType.Process, readCollection.Events[1].Type);
            Assert.Equal("WS-1", readCollection.Workstation.WorkstationCode);
            Assert.Equal("office", readCollection.Workstation.WorkstationName);
        }

        [Fact]
        public void DeepCloneGivesAnEqualButSeparateEvent()
        {
            AppEvent appEvent = CreateEvent();
            AppEvent clone = appEvent.DeepClone();
            Assert.NotSame(appEvent, clone);
            Assert.Equal(Dorsavan.AppEvents.Utils.SerializeAppEvent(appEvent), Dorsavan.AppEvents.Utils.SerializeAppEvent(clone));

            clone.PropertyCollection.Get("Cp.UserName").Value = "eva";
            Assert.Equal("jan", appEvent.GetUserName());
        }

        [Fact]
        public void UniquePropertyListKeepsOnePropertyPerNameWithTheLastValue()
        {
            var appEvent = new AppEvent(AppEventType.App, 3, null,
                new Property("Cp.SerName", "first"), new Property("Other", "x"), new Property("Cp.SerName", "second"));
            appEvent.PropertyCollection.Add(new Property("Other", "y"));
            appEvent.PropertyCollection.AddRange(new[] { new Property("New", "1"), new Property("New", "2") });

            Assert.Equal(new[] { "Cp.SerName", "Other", "New" }, appEvent.PropertyCollection.Select(p => p.Name).ToArray());
            Assert.Equal("second", appEvent.GetPropertyValue("Cp.SerName"));
            Assert.Equal("y", appEvent.GetPropertyValue("Other"));
            Assert.Equal("2", appEvent.GetPropertyValue("New"));
        }

        private static byte[] ParameterBytes(string culture, params Property[] properties)
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                var parameter = new Parameter();
                properties.ToList().ForEach(parameter.AddProperty);
                return parameter.ToBytes();
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        /// <summary>
        /// The bytes the communication integrity is computed over: the same on a Czech and an
        /// English computer, and different for values that differ only in letters outside ASCII.
        /// </summary>
        [Fact]
        public void ParameterBytesAreTheSameInEveryCultureAndTellAccentedValuesApart()
        {
            Assert.Equal(ParameterBytes("en-US", new Property("hodnota", "1"), new Property("chyba", "2")),
                ParameterBytes("cs-CZ", new Property("hodnota", "1"), new Property("chyba", "2")));
            Assert.NotEqual(ParameterBytes("cs-CZ", new Property("String1", "Dvořák")),
                ParameterBytes("cs-CZ", new Property("String1", "Dvočák")));
        }
    }
}
