using System;

namespace Fendavel.MSystemHlp
{
    /// <summary>
    /// Carries every message that BasePersistent logs; each goes to the console as one line.
    /// </summary>
    public static class OutputHelper
    {
        public static void WriteLine(string str)
        {
            Console.WriteLine(str);
        }
    }
}
