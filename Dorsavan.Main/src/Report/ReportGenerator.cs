/*
 * Builds a printable HTML report of the time figures currently held by the main view model, writes
 * it into a given folder, converts it to PDF there and opens the result. Generate is the only
 * public entry. It stores the parent view model in a field that every helper reads, so no helper
 * can run before it. The helpers append to one shared StringBuilder in a fixed order: summary,
 * then a legend table of the four time categories, then either per-user sections on the home
 * screen or one section per selected tab. Page breaks are empty paragraphs carrying a CSS
 * page-break style.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.MyListLibrary;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.PieGraph;
using Talderia.Dorsavan.Reports;
using Talderia.Dorsavan.Resources;
using Talderia.Dorsavan.StartScreen;

namespace Talderia.Dorsavan.Main.Report
{
  public class ReportGenerator
  {
    MainViewModel _parent;

    private void GenerateUsers(StringBuilder sb)
    {
      for (int i = 0; i < _parent.HomeScreenViewModel.Data.Count; i++)
      {
        // A break goes before every third user after the first group, so i = 3 and i = 6 start new
        // pages and each page holds at most three users.
        if (i > 0 && i%3 == 0)
          sb.Append("<p style='page-break-before: always' />");

        User user = _parent.HomeScreenViewModel.Data[i].User;
        sb.Append("<h2>" + HttpUtility.HtmlEncode(user.Name) + "</h2>");
        // The chart is referenced as graph plus the user's index, e.g. graph2.png for the third
        // user, and resolves against the folder doc.html is written to. This class does not create
        // those images.
        sb.Append("<p><img src='graph" + i + ".png' width='1024' /></p>");

        NumberChartViewModel sumVM = _parent.HomeScreenViewModel.Data[i].SumVM;
        GenerateLegend(sb, sumVM.Working, sumVM.Neutral, sumVM.NonWorking, sumVM.Pause);
      }
    }

    public void Generate(string folder, MainViewModel parent)
    {
      // Stored first because every helper reads the view model through this field rather than
      // through a parameter.
      _parent = parent;

      StringBuilder sb = new StringBuilder();

      // The stylesheet and images are linked by relative paths, so they resolve against the report
      // folder.
      sb.Append("<html><head><title>OptimUser</title><link rel='stylesheet' href='style.css' /></head><body>");
      GenerateSummary(sb);

      // On the home screen the overview totals come from the home screen. Otherwise they come from
      // the pie chart, and only the tabs that are selected add a section, so several sections can
      // appear in one report.
      if (_parent.MainScreenMode == EScreenMode.Home)
      {
        NumberChartViewModel sumVM = _parent.HomeScreenViewModel.Overview.SumVM;
        GenerateLegend(sb, sumVM.Working, sumVM.Neutral, sumVM.NonWorking, sumVM.Pause);

        sb.Append("<p style='page-break-before: always' />");

        GenerateUsers(sb);
      }
      else
      {
        GenerateLegend(sb, _parent.PieChartViewModel.WorkingTimeSpan, _parent.PieChartViewModel.NeutralTimeSpan, _parent.PieChartViewModel.NonWorkingTimeSpan, _parent.PieChartViewModel.PauseTimeSpan);

        sb.Append("<p style='page-break-before: always' />");

        if (_parent.Domains.IsSelectedTab)
          GenerateWeb(sb);

        if (_parent.Apps.IsSelectedTab)
          GenerateApp(sb);

        if (_parent.Pauses.IsSelectedTab)
          GeneratePause(sb);
      }

      sb.Append("</body></html>");

      // Both files go in the same folder, so the relative links in the HTML resolve there during
      // conversion. An existing doc.html is overwritten.
      string htmlFile = Path.Combine(folder, "doc.html");
      string pdfFile = Path.Combine(folder, "report.pdf");

      File.WriteAllText(htmlFile, sb.ToString(), Encoding.UTF8);

      PdfGenerator pdfGen = new PdfGenerator();
      pdfGen.GeneratePdfFromFile(htmlFile, pdfFile);

      // Opens the PDF through the shell, in whatever application the system associates with PDF
      // files, and returns without waiting for it.
      Process.Start(pdfFile);
    }

    void GenerateSummary(StringBuilder sb)
    {
      sb.Append("<img src='img/OptimUser_Logo.png' width='334' height='78' />");

      // The backslash escapes the colon so it is a literal separator in the custom format, e.g.
      // 9:05 comes out as 09:05.
      sb.Append("<p>" + Resources.Resources.Report_Summary_From + " " + _parent.ToolBarWithIntervalsViewModel.Model.From.ToShortDateString() + " " + _parent.ToolBarWithIntervalsViewModel.Model.FromTime.ToString("hh\\:mm") + "</p>");
      sb.Append("<p>" + Resources.Resources.Report_Summary_To + " " + _parent.ToolBarWithIntervalsViewModel.Model.To.ToShortDateString() + " " + _parent.ToolBarWithIntervalsViewModel.Model.ToTime.ToString("hh\\:mm") + "</p>");

      // Only users and computers ticked in their lists appear, joined with commas. With none
      // selected the line ends after the label.
      sb.Append("<p>" + Resources.Resources.Report_Summary_Users + " " + String.Join(", ", _parent.UserList.Where(x => x.IsSelected).Select(x => x.Name).ToArray()) + "</p>");
      sb.Append("<p>" + Resources.Resources.Report_Summary_Computers + " " + String.Join(", ", _parent.ComputerList.Where(x => x.IsSelected).Select(x => x.Name).ToArray()) + "</p>");

      // The generation time prints in the current culture's default date and time format.
      sb.Append("<p>" + Resources.Resources.Report_Summary_GeneratedDate + " " + DateTime.Now + "</p>");

      // The overall chart is linked as graph.png and shows only if that file exists in the report
      // folder.
      sb.Append("<p><img src='graph.png' width='1024' /></p>");
    }

    void GenerateLegend(StringBuilder sb, TimeSpan working, TimeSpan neutral, TimeSpan nonWorking, TimeSpan pause)
    {
      sb.Append("<h2>" + Resources.Resources.Report_Summary_Title + "</h2>");

      sb.Append("<table class='summary' border='1'>");

      // Durations are cut to whole seconds, dropping any fraction, e.g. 90.7 s becomes 90, and
      // handed to the converter as one array.
      object[] values = new object[] { (long)working.TotalSeconds, (long)neutral.TotalSeconds, (long)nonWorking.TotalSeconds, (long)pause.TotalSeconds };

      PercentConverter converter = new PercentConverter();

      object workingPerc = converter.Convert(values, null, ERowTypeEx2.Pause, null);
      object neutralPerc = converter.Convert(values, null, ERowTypeEx2.NonWorking, null);
      object nonWorkingPerc = converter.Convert(values, null, ERowTypeEx2.Neutral, null);
      object pausePerc = converter.Convert(values, null, ERowTypeEx2.Working, null);

      // Durations print in TimeSpan's default format, e.g. one and a half hours shows as 01:30:00,
      // and each percentage prints through its ToString.
      sb.Append("<tr><td><img src='img/ok.png' /></td><td>" + Resources.Resources.Report_Summary_Working + "</td><td>" + working + "</td><td class='right'>" + workingPerc + "</td></tr>");
      sb.Append("<tr><td><img src='img/neutral.png' /></td><td>" + Resources.Resources.Report_Summary_Neutral + "</td><td>" + neutral + "</td><td class='right'>" + neutralPerc + "</td></tr>");
      sb.Append("<tr><td><img src='img/bad.png' /></td><td>" + Resources.Resources.Report_Summary_NonWorking + "</td><td>" + nonWorking + "</td><td class='right'>" + nonWorkingPerc + "</td></tr>");
      sb.Append("<tr><td><img src='img/pause.png' /></td><td>" + Resources.Resources.Report_Summary_Pause + "</td><td>" + pause + "</td><td class='right'>" + pausePerc + "</td></tr>");

      sb.Append("</table>");
    }

    string FilterToString(PopModel filter)
    {
      StringBuilder sb = new StringBuilder();
      // Nothing is added when all three categories are shown, so an unfiltered table gets no note.
      // With all three hidden, one fixed text is used. Otherwise the shown categories are listed:
      // with working and neutral shown and non-working hidden, Text3 is followed by the working
      // and neutral labels joined by a comma.
      if (!filter.ShowWorking || !filter.ShowNeutral || !filter.ShowNonWorking)
      {
        sb.Append("<p class='gray'>");
        sb.Append(Resources.Resources.Report_Filter_Text1);
        sb.Append(" ");
        if (!filter.ShowWorking && !filter.ShowNeutral && !filter.ShowNonWorking)
          sb.Append(Resources.Resources.Report_Filter_Text2);
        else
        {
          List<String> filterTags = new List<string>();
          if (filter.ShowWorking)
            filterTags.Add(Resources.Resources.Report_Filter_Working);
          if (filter.ShowNeutral)
            filterTags.Add(Resources.Resources.Report_Filter_Neutral);
          if (filter.ShowNonWorking)
            filterTags.Add(Resources.Resources.Report_Filter_NonWorking);

          sb.Append(Resources.Resources.Report_Filter_Text3 + " " + String.Join(", ", filterTags.ToArray()));
        }
        sb.Append("</p>");
      }

      return sb.ToString();
    }

    void GenerateWeb(StringBuilder sb)
    {
      sb.Append("<h2>" + Resources.Resources.Report_Web_Title + "</h2>");
      sb.Append("<p>" + Resources.Resources.Report_Web_Text + "</p>");

      PopModel filter = _parent.Domains.DomainMainViewModel.FirstColumnFilter;
      string filterText = FilterToString(filter);

      sb.Append(filterText);

      sb.Append("<table class='center'>");

      int sortIndex = _parent.Domains.DomainMainViewModel.ColumnSortedIndex;
      bool isAsc = _parent.Domains.DomainMainViewModel.SortKindAsc;
      string sortImgTxt = SortToString(isAsc);

      // The sort arrow goes only on the header whose column enum value equals the sorted index. An
      // index that matches none of the three leaves every header without an arrow.
      sb.Append("<tr class='header'><th>" + Resources.Resources.Report_Web_Columns_Type + (sortIndex == (int)EOrderWebByColumn.Type ? sortImgTxt : "") + "</th><th>" + Resources.Resources.Report_Web_Columns_Domain + (sortIndex == (int)EOrderWebByColumn.Domain ? sortImgTxt : "") + "</th><th>" + Resources.Resources.Report_Web_Columns_Duration + (sortIndex == (int)EOrderWebByColumn.Duration ? sortImgTxt : "") + "</th></tr>");

      // An empty list gets one row spanning all three columns, and the loop below then adds
      // nothing.
      if (_parent.Domains.DomainMainViewModel.Data.Count == 0)
      {
        sb.Append("<tr class='neutral'><td colspan='3'>" + Resources.Resources.Report_Web_NoData + "</td></tr>");
      }

      foreach (IListItem item in _parent.Domains.DomainMainViewModel.Data)
      {
        // Items that are not web rows are skipped without output.
        WebRowVM web = item as WebRowVM;
        if (web != null)
        {
          string imgTxt;
          switch (web.RowType)
          {
            case ERowType.Neutral:
              sb.Append("<tr class='neutral'>");
              imgTxt = "img/neutral_white.png";
              break;
            case ERowType.Working:
              sb.Append("<tr class='working'>");
              imgTxt = "img/ok_white.png";
              break;
            case ERowType.NonWorking:
              sb.Append("<tr class='non-working'>");
              imgTxt = "img/bad_white.png";
              break;
            default:
              // Any row type outside the three listed throws. That ends Generate before doc.html
              // is written, so no report file is produced.
              throw new Exception();
          }

          // Names are HTML-encoded so characters such as < or & in a domain do not break the
          // markup.
          sb.Append("<td><img src='" + imgTxt + "' /></td><td>" + HttpUtility.HtmlEncode(web.Name) + "</td><td>" + web.Duration + "</td></tr>");
        }
      }

      sb.Append("</table>");
      // The break lets the next selected section start on a new page. The pause section adds none
      // because it always comes last.
      sb.Append("<p style='page-break-before: always' />");
    }

    string SortToString(bool isAsc)
    {
      string sortImgTxt;
      if (isAsc)
        sortImgTxt = "<img src='img/sort_asc.png' style='vertical-align: baseline; margin-left: 5px' />";
      else
        sortImgTxt = "<img src='img/sort_desc.png' style='vertical-align: baseline; margin-left: 5px' />";

      return sortImgTxt;
    }

    /// <summary>
    /// Same layout as the web section, but it reads the applications view model and its own column
    /// enum. Non-application items are skipped, and an unknown row type throws here too.
    /// </summary>
    void GenerateApp(StringBuilder sb)
    {
      sb.Append("<h2>" + Resources.Resources.Report_App_Title + "</h2>");
      sb.Append("<p>" + Resources.Resources.Report_App_Text + "</p>");

      PopModel filter = _parent.Apps.AppMainViewModel.FirstColumnFilter;
      string filterText = FilterToString(filter);

      sb.Append(filterText);

      sb.Append("<table class='center'>");

      int sortIndex = _parent.Apps.AppMainViewModel.ColumnSortedIndex;
      bool isAsc = _parent.Apps.AppMainViewModel.SortKindAsc;
      string sortImgTxt = SortToString(isAsc);

      sb.Append("<tr class='header'><th>" + Resources.Resources.Report_App_Columns_Type + (sortIndex == (int)EOrderAppByColumn.Type ? sortImgTxt : "") + "</th><th>" + Resources.Resources.Report_App_Columns_Application + (sortIndex == (int)EOrderAppByColumn.Application ? sortImgTxt : "") + "</th><th>" + Resources.Resources.Report_App_Columns_Duration + (sortIndex == (int)EOrderAppByColumn.Duration ? sortImgTxt : "") + "</th></tr>");

      if (_parent.Apps.AppMainViewModel.Data.Count == 0)
      {
        sb.Append("<tr class='neutral'><td colspan='3'>" + Resources.Resources.Report_App_NoData + "</td></tr>");
      }

      foreach (IListItem item in _parent.Apps.AppMainViewModel.Data)
      {
        AppRowVM app = item as AppRowVM;
        if (app != null)
        {
          string imgTxt;
          switch (app.RowType)
          {
            case ERowType.Neutral:
              sb.Append("<tr class='neutral'>");
              imgTxt = "img/neutral_white.png";
              break;
            case ERowType.Working:
              sb.Append("<tr class='working'>");
              imgTxt = "img/ok_white.png";
              break;
            case ERowType.NonWorking:
              sb.Append("<tr class='non-working'>");
              imgTxt = "img/bad_white.png";
              break;
            default:
              throw new Exception();
          }

          sb.Append("<td><img src='" + imgTxt + "' /></td><td>" + HttpUtility.HtmlEncode(app.Name) + "</td><td>" + app.Duration + "</td></tr>");
        }
      }

      sb.Append("</table>");
      sb.Append("<p style='page-break-before: always' />");
    }

    /// <summary>
    /// Pauses have no category filter and no sort arrow. Every row uses the neutral style, and
    /// items that are not pause rows are skipped.
    /// </summary>
    void GeneratePause(StringBuilder sb)
    {
      sb.Append("<h2>" + Resources.Resources.Report_Pause_Title + "</h2>");
      sb.Append("<p>" + Resources.Resources.Report_Pause_Text + "</p>");

      sb.Append("<table class='center'>");

      sb.Append("<tr class='header'><th>" + Resources.Resources.Report_Pause_Interval + "</th><th>" + Resources.Resources.Report_Pause_Duration + "</th></tr>");

      if (_parent.Pauses.PauseMainViewModel.Data.Count == 0)
      {
        sb.Append("<tr class='neutral'><td colspan='2'>" + Resources.Resources.Report_Pause_NoData + "</td></tr>");
      }

      foreach (IListItem item in _parent.Pauses.PauseMainViewModel.Data)
      {
        PauseRowVM pause = item as PauseRowVM;
        if (pause != null)
        {
          sb.Append("<tr class='neutral'><td>" + pause.Interval + "</td><td>" + pause.Duration + "</td></tr>");
        }
      }

      sb.Append("</table>");
    }
  }
}
