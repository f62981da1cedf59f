// Stand-in for the Windows event system (SENS with the COM+ Event System), which creates the
// subscriber Dorsavan.Sens.Sens and calls its ISensLogon/ISensLogon2 methods when a user logs on,
// logs off, locks or unlocks. Here a user types the events, one per line:
//   logon DOMAIN\user sessionId | logoff DOMAIN\user sessionId | lock DOMAIN\user | unlock DOMAIN\user
// and "quit" (or the end of input) ends it.
using System;
using SensEvents;

namespace SensEventSystem
{
    internal static class Program
    {
        private static void Main()
        {
            using (var sens = new Dorsavan.Sens.Sens())
            {
                ISensLogon sensLogon = sens;
                ISensLogon2 sensLogon2 = sens;
                Console.WriteLine("logon|logoff DOMAIN\\user sessionId, lock|unlock DOMAIN\\user, quit");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    uint sessionId = 0;
                    if (words.Length == 1 && words[0] == "quit")
                    {
                        break;
                    }
                    if (words.Length == 3 && words[0] == "logon" && uint.TryParse(words[2], out sessionId))
                    {
                        sensLogon2.Logon(words[1], sessionId);
                    }
                    else if (words.Length == 3 && words[0] == "logoff" && uint.TryParse(words[2], out sessionId))
                    {
                        sensLogon2.Logoff(words[1], sessionId);
                    }
                    else if (words.Length == 2 && words[0] == "lock")
                    {
                        sensLogon.DisplayLock(words[1]);
                    }
                    else if (words.Length == 2 && words[0] == "unlock")
                    {
                        sensLogon.DisplayUnlock(words[1]);
                    }
                    else
                    {
                        Console.WriteLine("not understood: " + line);
                        continue;
                    }
                    Console.WriteLine("done: " + line);
                }
            }
        }
    }
}
