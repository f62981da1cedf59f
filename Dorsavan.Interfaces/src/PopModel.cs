/*
 * Holds three settable flags named working, neutral and non-working; the constructor sets all
 * three to true, so a new instance starts with every flag on.
 */
namespace Talderia.Dorsavan.Interfaces
{
    public class PopModel
    {
        public bool ShowWorking { get; set; }
        public bool ShowNeutral { get; set; }
        public bool ShowNonWorking { get; set; }

        public PopModel()
        {
            ShowWorking = true;
            ShowNeutral = true;
            ShowNonWorking = true;
        }
    }
}
