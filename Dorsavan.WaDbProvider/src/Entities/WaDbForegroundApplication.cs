using System;

namespace Dorsavan.WaDbProvider.Entities
{
    /// <summary>
    /// One foreground application span within a user time frame. Every descriptive field is an id
    /// into its own lookup table, such as tbl_Application or tbl_Directory, so repeated strings are
    /// stored once. The ids are plain ints, not references.
    /// </summary>
    public class WaDbForegroundApplication
    {
        public virtual int Id { get; protected set; }
        public virtual int UserTimeFrameId { get; set; }
        public virtual int DriveNameId { get; set; }
        public virtual int DirectoryId { get; set; }
        public virtual int ApplicationId { get; set; }
        public virtual int AppProductNameId { get; set; }
        public virtual int AppDescriptionId { get; set; }
        public virtual int AppCopyrightId { get; set; }
        public virtual int Duration { get; set; }

        public override string ToString()
        {
            return string.Format(
                    "WaDbForegroundApplication: Id = {0}, UserTimeFrameId = {1}, DriveNameId = {2}, DirectoryId = {3}, ApplicationId = {4}, AppProductNameId = {5}, AppDescriptionId = {6}, AppCopyrightId = {7}, Duration = {8}",
                    Id, UserTimeFrameId, DriveNameId, DirectoryId, ApplicationId, AppProductNameId, AppDescriptionId,
                    AppCopyrightId, Duration);
        }
    }
}
