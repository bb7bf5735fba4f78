using System;
using System.Runtime.InteropServices;
using com.priverix.bugtale.agent;
using com.priverix.bugtale.agent.otl;

// Plays the native agent's part: logs each argument as rewritten logging code would, starts a
// transaction through the stand-in, reads the thread's ring buffer and shows the tiny link.
class Program
{
    [DllImport("DNAgent.dll")]
    static extern void SCV(long version);

    static void Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (i == 1)
            {
                SCV(1);
            }
            if (i > 0 && i == args.Length - 1)
            {
                OTL.g().aCE("example", 0, 1, args[i], new object[] { i + 1, args.Length });
            }
            else
            {
                OTL.g().aCE("example", 0, 1, args[i]);
            }
        }

        var c = OTL.g().c;
        Console.WriteLine($"crsi {c.crsi}, crti {c.crti}");
        for (int slot = 0; slot < Math.Min(c.crsi, c.crbMC); slot++)
        {
            int count = c.crbXOC[slot];
            var values = count < 0
                ? new[] { c.crb0[slot], string.Join(",", (string[])c.crb1[slot]) }
                : new[] { c.crb0[slot], c.crb1[slot], c.crb2[slot], c.crb3[slot] }[..(count + 1)];
            Console.WriteLine($"[{slot}] level {c.crbLL[slot]} {c.crbLN[slot]} extra {count}: {string.Join(" | ", values)}");
        }

        if (args.Length > 0)
        {
            Func<string, Exception, string> formatter = (state, e) => "message: " + state;
            var oo = (OOException)LoggerHelper.createOOExeptionWithFormatterResult(1, formatter, args[0], null, 32);
            // The agent writes the link into the exception's buffer.
            string link = " t/" + c.msbUuid.ToString("x");
            link.CopyTo(0, oo._tinyLink, 0, link.Length);
            oo._tinyLinkLength = (uint)link.Length;
            LoggerHelper.overrideFunc(new string(oo._tinyLink, 0, (int)oo._tinyLinkLength), ref formatter);
            Console.WriteLine(formatter(args[0], oo));
        }
    }
}
