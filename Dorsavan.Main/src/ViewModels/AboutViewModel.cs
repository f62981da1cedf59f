using System;
using System.Reflection;
using GalaSoft.MvvmLight;

namespace Talderia.Dorsavan.Main.ViewModels
{
    /// <summary>
    /// View model of AboutWindow: the program's version and copyright years.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public string Version { get; private set; }
        public string Copyright { get; private set; }

        public AboutViewModel()
        {
            Version = string.Format(Resources.Resources.AboutDialog_Version, Assembly.GetExecutingAssembly().GetName().Version);
            Copyright = string.Format(Resources.Resources.AboutDialog_Copyright, DateTime.Now.Year);
        }
    }
}
