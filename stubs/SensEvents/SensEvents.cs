// Stand-in for the SensEvents interop assembly that tlbimp generates from the Windows SENS type
// library (%SystemRoot%\System32\Sens.dll). It holds only the two interfaces that Dorsavan.Sens
// implements, as plain interfaces with the members of the SENS logon events; there is no COM here.
namespace SensEvents
{
    public interface ISensLogon
    {
        void Logon(string bstrUserName);
        void Logoff(string bstrUserName);
        void StartShell(string bstrUserName);
        void DisplayLock(string bstrUserName);
        void DisplayUnlock(string bstrUserName);
        void StartScreenSaver(string bstrUserName);
        void StopScreenSaver(string bstrUserName);
    }

    public interface ISensLogon2
    {
        void Logon(string bstrUserName, uint dwSessionId);
        void Logoff(string bstrUserName, uint dwSessionId);
        void SessionDisconnect(string bstrUserName, uint dwSessionId);
        void SessionReconnect(string bstrUserName, uint dwSessionId);
        void PostShell(string bstrUserName, uint dwSessionId);
    }
}
