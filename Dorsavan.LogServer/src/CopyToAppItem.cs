/*
 * Holds an application event type and an item id for copying to an application, with a readable
 * text form for logging.
 */
using Dorsavan.Constants;
using Dorsavan.LogServerDatabase;

namespace Dorsavan.LogServer {
    public class CopyToAppItem {
        public AppEventType Type { get; set; }
        public IItem Id { get; set; }

        public override string ToString() {
            return string.Format(
                "Type = {0}, Id = {1}",
                Type,
                Id
            );
        }
    }
}
