using System;
using Dorsavan.Configuration;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Xunit;
using Res = Talderia.Dorsavan.Resources.Resources;

namespace Dorsavan.Tests.Statistics
{
    public class StatisticsLibrariesTests
    {
        [Fact]
        public void ResourceStringsReadTheirTextFromTheEmbeddedResource()
        {
            // Each assertion pins the exact text, format items included, so a changed or missing
            // resource entry fails here.
            Assert.Equal("Summary report", Res.Report_Summary_Title);
            Assert.Equal("Filter - only webs of type:", Res.Report_Filter_Text2);
            Assert.Equal("{0}\n\n{1}\n\n{2}", Res.ErrorWindow_DetailText);
            Assert.Equal("Evidence database server \"{0}\".\n", Res.SettingDialog_Line2);
            Assert.Equal("", Res.Licence2Dialog_Line3_Part2);
        }

        /// <summary>
        /// A second Save on the same loaded configuration writes its own values (BasicConfig's
        /// setter changed a copy of a property it already held).
        /// </summary>
        [Fact]
        public void ViewerSettingsSavedTwiceKeepTheSecondValues()
        {
            // These are the six settings the two saves write, including isDockedSideBar, which
            // only the second save sets.
            using (new MachineSettings("appData.gui.fromTime", "appData.gui.toTime", "appData.gui.daysOfWeek", "appData.gui.graphType",
                "appData.gui.companyName", "appData.gui.isDockedSideBar"))
            {
                DorsavanConfiguration configuration = new DorsavanConfiguration();
                configuration.Load();
                configuration.Save(new ConfigModel { FromTime = TimeSpan.FromHours(7), ToTime = TimeSpan.FromHours(24), DaysOfWeek = EDayOfWeek.Working, GraphType = EGraphType.Bar, CompanyName = "A" });
                // Every value except GraphType differs from the first save, so any field still
                // holding the first save's value fails a check below.
                configuration.Save(new ConfigModel { FromTime = TimeSpan.FromHours(8), ToTime = TimeSpan.FromHours(17), DaysOfWeek = EDayOfWeek.Monday, GraphType = EGraphType.Bar, CompanyName = "B", IsDockedSideBar = true });

                // A new instance reads what was stored, not what the saving instance holds in
                // memory.
                ConfigModel read = new DorsavanConfiguration().Load();
                Assert.Equal(TimeSpan.FromHours(8), read.FromTime);
                Assert.Equal(TimeSpan.FromHours(17), read.ToTime);
                Assert.Equal(EDayOfWeek.Monday, read.DaysOfWeek);
                Assert.Equal(EGraphType.Bar, read.GraphType);
                Assert.Equal("B", read.CompanyName);
                Assert.True(read.IsDockedSideBar);
            }
        }
    }
}
