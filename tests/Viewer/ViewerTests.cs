using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.Reports;
using Xunit;

namespace Dorsavan.Tests.Viewer
{
    /// <summary>
    /// The viewer (028) is WPF and does not run here; these are its jobs that run without WPF,
    /// through the libraries it uses: the navigation history its view model keeps, and the
    /// report's PDF step.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// The view model's history: every change is a snapshot; back and forward return the ones
        /// before and after, home goes to the start, and an unchanged snapshot adds nothing (the
        /// selected hour counts only when the chart shows hours).
        /// </summary>
        [Fact]
        public void BackAndForwardMoveThroughTheSnapshots()
        {
            HistorySnapShot home = new HistorySnapShot { MainScreenMode = EScreenMode.Home, From = new DateTime(2024, 3, 4), To = new DateTime(2024, 3, 10),
                ToTime = TimeSpan.FromHours(24), SelectedInterval = ESelectedInterval.Month, SelectedDays = EDayOfWeek.All };
            home.SelectedUsers.AddRange(new long[] { 1, 2 });
            HistoryManager<HistorySnapShot> history = new HistoryManager<HistorySnapShot>(home);
            int refreshed = 0;
            history.Refresh = () => refreshed++;

            HistorySnapShot user = history.Current;
            user.MainScreenMode = EScreenMode.Detail;
            user.SelectedUsers.Set(new long[] { 2 });
            Assert.True(history.AddSnapShot(user));
            HistorySnapShot day = history.Current;
            day.From = day.To = new DateTime(2024, 3, 5);
            day.SelectedInterval = ESelectedInterval.Day;
            Assert.True(history.AddSnapShot(day));
            day.SelectedTime = TimeSpan.FromHours(9);
            Assert.True(history.AddSnapShot(day));
            HistorySnapShot sameWeek = history.Current;
            sameWeek.SelectedInterval = ESelectedInterval.Month;
            Assert.True(history.AddSnapShot(sameWeek));
            sameWeek.SelectedTime = null;
            Assert.False(history.AddSnapShot(sameWeek));

            history.Undo();
            history.Undo();
            Assert.Null(history.Current.SelectedTime);
            Assert.Equal(ESelectedInterval.Day, history.Current.SelectedInterval);
            history.Undo();
            Assert.Equal(new long[] { 2 }, history.Current.SelectedUsers);
            Assert.Equal(EScreenMode.Detail, history.Current.MainScreenMode);
            history.Redo();
            Assert.Equal(new DateTime(2024, 3, 5), history.Current.From);
            Assert.Equal(4, refreshed);

            history.Home();
            Assert.Equal(EScreenMode.Home, history.Current.MainScreenMode);
            Assert.Equal(new long[] { 1, 2 }, history.Current.SelectedUsers);
            Assert.False(history.CanRedo);
            history.Undo();
            Assert.Equal(new DateTime(2024, 3, 5), history.Current.From);
        }

        /// <summary>
        /// The report's HTML (as ReportGenerator writes it, with images beside it or missing)
        /// becomes report.pdf.
        /// </summary>
        [Fact]
        public void TheReportHtmlBecomesAPdf()
        {
            string folder = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            try
            {
                File.WriteAllBytes(Path.Combine(folder, "graph.png"), Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGMQ2BUAAAH4ARtd7Oz0AAAAAElFTkSuQmCC"));
                string html = "<html><head><title>OptimUser</title><link rel='stylesheet' href='style.css' /></head><body>" +
                    "<img src='img/OptimUser_Logo.png' width='334' height='78' /><p>from 4. 3. 2024 00:00</p><p>Users: Žofie</p>" +
                    "<p><img src='graph.png' width='1024' /></p><h2>Summary report</h2><table class='summary' border='1'>" +
                    "<tr><td><img src='img/ok.png' /></td><td>Working - Work</td><td>01:00:00</td><td class='right'>50 %</td></tr></table>" +
                    "<p style='page-break-before: always' /><table class='center'><tr class='header'><th>Type</th><th>Domain</th><th>Duration, %</th></tr>" +
                    "<tr class='working'><td><img src='img/ok_white.png' /></td><td>work.example &amp; co</td><td>00:30:00</td></tr></table></body></html>";
                File.WriteAllText(Path.Combine(folder, "doc.html"), html, Encoding.UTF8);

                new PdfGenerator().GeneratePdfFromFile(Path.Combine(folder, "doc.html"), Path.Combine(folder, "report.pdf"));

                byte[] pdf = File.ReadAllBytes(Path.Combine(folder, "report.pdf"));
                Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
                Assert.Contains("/Image", Encoding.ASCII.GetString(pdf));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A list tab as the list's view model sees it: the reloads that a sort asks for.
        /// </summary>
        private class ListTab : IAppsViewModel
        {
            public int Reloads;
            public int RowCount { get { return 50; } }
            public string SearchText { get { return ""; } }
            public void UpdateListWithoutGraphs() { Reloads++; }
            public PopModel GetPopModel() { return new PopModel(); }
            public void More() { }
            public List<ITopUserItem> LoadToolTip(long id) { return null; }
        }

        /// <summary>
        /// A column header button passes its index as text (CommandParameter="1").
        /// </summary>
        [Fact]
        public void AColumnHeaderSortsItsColumnDescendingAndAgainAscending()
        {
            // The application tab's list as AppsViewModel makes it, here over a tab that counts the
            // reloads (no type of this assembly derives from the WPF program's: WCF's client
            // configuration reads every type of the loaded assemblies).
            var tab = new ListTab();
            var list = (ListMainViewModel)FormatterServices.GetUninitializedObject(typeof(AppMainViewModel));
            typeof(ListMainViewModel).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(IAppsViewModel), typeof(int) }, null)
                .Invoke(list, new object[] { tab, 2 });

            list.SortCommand.Execute("1");
            Assert.Equal(1, list.ColumnSortedIndex);
            Assert.False(list.SortKindAsc);
            list.SortCommand.Execute("1");
            Assert.True(list.SortKindAsc);
            Assert.Equal(2, tab.Reloads);
        }
    }
}
