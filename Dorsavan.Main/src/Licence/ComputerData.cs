using System;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// A computer of WaDb in the lists of the too-many-computers dialog.
    /// </summary>
    public class ComputerData
    {
        public long Id { get; private set; }
        public string Name { get; private set; }
        public DateTime LastEntry { get; private set; }

        public ComputerData(Computer computer)
        {
            Id = computer.Id;
            Name = computer.Name;
            LastEntry = computer.LastActivity;
        }
    }
}
