using System.Diagnostics;

namespace Talderia.Dorsavan.DataLayer
{
    /// <summary>
    /// Receives the text of every command the data provider runs.
    /// </summary>
    public class Logger
    {
        public virtual void Write(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
