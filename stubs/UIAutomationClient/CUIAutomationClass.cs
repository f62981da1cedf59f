// Stand-in for the tlbimp interop assembly Interop.UIAutomationClient (from the UIAutomationCore
// type library, a Windows COM part; a COM reference cannot be imported here). It holds only the
// coclass Gui creates, with the CUIAutomation CLSID: on Windows creating it starts the COM class,
// elsewhere creating it fails, which Gui's Helper.TestInstalledUIA3 catches.
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    [ComImport]
    [Guid("FF48DBA4-60EF-4201-AA87-54103EEF594E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CUIAutomationClass
    {
    }
}
