namespace Talderia.Dorsavan.Main.ServiceReference
{
    /// <summary>
    /// The licence states of the vendor's web service, as the viewer shows them. The first seven
    /// have the numbers of the service's contract (041 holds a generated copy of them); Free,
    /// ExpiredFree and ExpiredFree40 belong to a free edition that Licence (016) has no type for;
    /// Undefined is a licence that Licence cannot read (none stored, or a malformed number).
    /// </summary>
    public enum ELicenceStateAdvanced
    {
        Trial = 0,
        ExpiredTrial = 1,
        Sales = 2,
        ExpiredSales = 3,
        Full = 4,
        Expired30 = 5,
        ExpiredFull = 6,
        Free = 7,
        ExpiredFree = 8,
        ExpiredFree40 = 9,
        Undefined = 10
    }
}
