using System;
using System.Collections.Generic;
using System.IO;
using Dorsavan.Configuration.Provider;

namespace Dorsavan.Configuration
{
    /// <summary>
    /// One removable volume, as the statistics viewer's configuration lists them. Sizes are
    /// in bytes.
    /// </summary>
    public class RemovableVolume
    {
        public string Path { get; set; }
        public string Label { get; set; }
        public UInt64 FreeBytes { get; set; }
        public UInt64 TotalBytes { get; set; }
        public bool ReadOnly { get; set; }
    }

    public static partial class Utils
    {
        /// <summary>
        /// The next time the WaData import of Data2Db runs, from its cron schedule
        /// (configuration.data2Db.triggerCronWaData); null when the schedule never fires again.
        /// </summary>
        public static DateTime? GetNextDbImportTime()
        {
            string cron = new ConfigurationProvider().Configuration.Data2Db.TriggerCronWaData.GetValue();
            DateTimeOffset? next = new Quartz.CronExpression(cron).GetNextValidTimeAfter(DateTimeOffset.Now);
            return next.HasValue ? next.Value.LocalDateTime : (DateTime?)null;
        }

        /// <summary>
        /// The removable volumes that are ready (a medium is in).
        /// </summary>
        public static List<RemovableVolume> GetRemovableVolumes()
        {
            List<RemovableVolume> volumes = new List<RemovableVolume>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Removable || !drive.IsReady)
                    continue;

                volumes.Add(new RemovableVolume
                {
                    Path = drive.RootDirectory.FullName,
                    Label = drive.VolumeLabel,
                    FreeBytes = (UInt64)drive.AvailableFreeSpace,
                    TotalBytes = (UInt64)drive.TotalSize,
                    ReadOnly = (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) != 0
                });
            }
            return volumes;
        }
    }
}
