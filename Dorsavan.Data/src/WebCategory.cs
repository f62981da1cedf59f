/*
 * Named web category tagged with an activity type.
 */
using System;

namespace Talderia.Dorsavan.Data
{
    public class WebCategory
    {
        public long Id { get; private set; }
        public String Name { get; private set; }
        /// <summary>
        /// Only Type can change after construction; Id and Name are fixed.
        /// </summary>
        public ERowType Type { get; set; }
  
        public WebCategory(long id, String name, ERowType type)
        {
            this.Id = id;
            this.Name = name;
            this.Type = type;
        }
    }
}
