/*
 * Describes one configured region: its number, event type and message id entries, built by parsing
 * a configuration text.
 */
namespace Dorsavan.LogServerDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Dorsavan.Constants;

    public class Region
    {
        public int RowNumber { get; private set; }

        public AppEventType MessageType { get; private set; }

        public MessageIdCollection MessageIds { get; private set; }

        public Region(int rowNumber, AppEventType messageType, IItem[] messageIds)
        {
            this.RowNumber = rowNumber;
            this.MessageType = messageType;
            this.MessageIds = new MessageIdCollection(messageIds);
        }

        /// <summary>
        /// Parses text of the form number;type;ids, with ids separated by commas and * as the
        /// wildcard: 4;2;10,* gives row 4, type value 2 and entries 10 and *. Fewer than three
        /// parts or a non-numeric id throws, and LogServerDb.AddRegion logs and skips such entries;
        /// only an exact * counts as a wildcard.
        /// </summary>
        public static Region CreateRegion(string region)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            var parts = region.Split(';');
            var rowNumber = int.Parse(parts[0]);
            var messageType = (AppEventType)int.Parse(parts[1]);
            var list = new List<IItem>();
            var items = parts[2];
            foreach (var item in items.Split(','))
            {
                IItem messageId = null;
                if (item == "*")
                {
                    messageId = new AsteriskItem();
                }
                else
                {
                    int id = int.Parse(item);
                    messageId = new NumberItem(id);
                }

                list.Add(messageId);
            }

            return new Region(rowNumber, messageType, list.ToArray());
        }

        /// <summary>
        /// Lists the ids comma-separated after the number and type, for example MessageIds = 10, *.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("RowNumber = {0}, MessageType = {1}, MessageIds = ", RowNumber, MessageType);
            string[] strMessageIds = MessageIds.Select(x => x.ToString()).ToArray();
            var str = string.Join(", ", strMessageIds);
            sb.Append(str);
            return sb.ToString();
        }
    }
}
