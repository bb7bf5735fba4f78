/*
 * Exercises the thread-local log ring reached through OTL.g(), its context-driven transaction
 * marking, and the LoggerHelper exception and formatter helpers. Ring tests run their logging
 * through OnNewThread, which returns that thread's Cer and rethrows any exception raised there.
 * Each test then checks the ring's parallel per-slot arrays, its write index crbi and its total
 * count crsi.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using com.priverix.bugtale.agent;
using com.priverix.bugtale.agent.otl;
using Xunit;

public class JobTests
{
    // Sets the stand-in agent's context version for the calling thread.
    [DllImport("DNAgent.dll")]
    static extern void SCV(long version);

    // OTL and the context version are per thread, so each test logs on a new thread of its own.
    static Cer OnNewThread(Action log)
    {
        Cer cer = null;
        Exception failure = null;
        var thread = new Thread(() =>
        {
            // The Cer has to be read on the worker thread, because calling OTL.g() from the test
            // thread afterwards would return a different context.
            try { log(); cer = OTL.g().c; }
            catch (Exception e) { failure = e; }
        });
        thread.Start();
        thread.Join();
        // Rethrowing after Join means a failure inside the worker, assertion failures included,
        // fails the test instead of being lost on that thread.
        if (failure != null) throw failure;
        return cer;
    }

    [Fact]
    public void RecordsEntriesInTheThreadRing()
    {
        long before = 0, after = 0;
        var cer = OnNewThread(() =>
        {
            // crbTS is expected in the same unit, milliseconds derived from UTC ticks, so every
            // timestamp must fall between before and after.
            before = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            OTL.g().aCE("a", 1, 2, "m0");
            OTL.g().aCE("b", 2, 3, "m1", 42);
            OTL.g().aCE("c", 3, 4, "m2", "x", 8);
            OTL.g().aCE("d", 4, 5, 7, "x", "y", "z");
            after = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        });

        Assert.Equal(4, cer.crbi);
        Assert.Equal(4, cer.crsi);
        Assert.Equal(new[] { "a", "b", "c", "d" }, cer.crbLN[..4]);
        Assert.Equal(new sbyte[] { 1, 2, 3, 4 }, cer.crbPI[..4]);
        Assert.Equal(new[] { 2, 3, 4, 5 }, cer.crbLL[..4]);
        // crbXOC counts the values after the message, from 0 for "m0" up to 3 for 7, "x", "y",
        // "z".
        Assert.Equal(new[] { 0, 1, 2, 3 }, cer.crbXOC[..4]);
        // Stored values are strings, so the int 7 reads back as "7" and unused value slots stay
        // null.
        Assert.Equal(new object[] { "m0", "m1", "m2", "7" }, cer.crb0[..4]);
        Assert.Equal(new object[] { null, "42", "x", "x" }, cer.crb1[..4]);
        Assert.Equal(new object[] { null, null, "8", "y" }, cer.crb2[..4]);
        Assert.Equal(new object[] { null, null, null, "z" }, cer.crb3[..4]);
        Assert.All(cer.crbTS[..4], ts => Assert.InRange(ts, before, after));
    }

    [Fact]
    public void MarksTransactionsFromTheContextVersion()
    {
        var crti = new long[5];
        OnNewThread(() =>
        {
            var c = OTL.g().c;
            SCV(5);
            OTL.g().aCE("l", 0, 1, "first entry of the thread records no context");
            crti[0] = c.crti;
            OTL.g().aCE("l", 0, 1, "starts transaction 5");
            crti[1] = c.crti;
            OTL.g().aCE("l", 0, 1, "still in 5");
            crti[2] = c.crti;
            SCV(6);
            OTL.g().aCE("l", 0, 1, "starts transaction 6");
            crti[3] = c.crti;
            SCV(-1);
            OTL.g().aCE("l", 0, 1, "outside");
            crti[4] = c.crti;
        });
        // crti holds the sequence index of the entry that started the current transaction. SCV(5)
        // yields 1 at the second entry and stays 1 while the version is unchanged. SCV(6) yields
        // 3, and -1 means no transaction.
        Assert.Equal(new long[] { -1, 1, 1, 3, -1 }, crti);
    }

    [Fact]
    public void CapturesFormatterTextInOOException()
    {
        var boom = new InvalidOperationException();
        Func<int, Exception, string> formatter = (state, e) => $"state {state} {e.GetType().Name}";

        var result = LoggerHelper.createOOExeptionWithFormatterResult(4, formatter, 9, boom, 16);

        var oo = Assert.IsType<OOException>(result);
        Assert.Equal("state 9 InvalidOperationException", oo.Message);
        // The last argument, 16, sets the size of the _tinyLink buffer the agent writes into.
        Assert.Equal(16, oo._tinyLink.Length);
    }

    [Fact]
    public void AppendsTinyLinkToFormattedMessage()
    {
        int calls = 0;
        Func<string, Exception, string> formatter = (state, e) => { calls++; return "msg " + state; };

        LoggerHelper.overrideFunc(" t/1", ref formatter);

        // The wrapped formatter calls the original once and appends the link to its result.
        Assert.Equal("msg x t/1", formatter("x", null));
        Assert.Equal(1, calls);
    }

    [Fact]
    public void DropsEntriesBelowMinimumLevel()
    {
        var cer = OnNewThread(() =>
        {
            // A level one below Conf.cMLL is dropped, so "kept" lands in slot 0 and crsi is 1.
            OTL.g().aCE("l", 0, Conf.cMLL - 1, "dropped");
            OTL.g().aCE("l", 0, Conf.cMLL, "kept");
        });
        Assert.Equal(1, cer.crsi);
        Assert.Equal("kept", cer.crb0[0]);
    }

    [Fact]
    public void ArrayOverloadStoresNegativeCountAndStrings()
    {
        var cer = OnNewThread(() =>
        {
            OTL.g().aCE("l", 0, 1, "m", new object[] { 1, null, "x" });
            OTL.g().aCE("l", 0, 1, "m", (object[])null);
        });
        // The array overload stores the negated length, -3, and a string[] in which null becomes
        // "". A null array stores count 0 and a null value.
        Assert.Equal(-3, cer.crbXOC[0]);
        Assert.Equal(new[] { "1", "", "x" }, Assert.IsType<string[]>(cer.crb1[0]));
        Assert.Equal(0, cer.crbXOC[1]);
        Assert.Null(cer.crb1[1]);
    }

    [Fact]
    public void RingWrapsAtCapacityWhileSequenceKeepsCounting()
    {
        var cer = OnNewThread(() =>
        {
            for (int i = 0; i <= Conf.cMMC; i++)
            {
                OTL.g().aCE("l", 0, 1, i);
            }
        });
        Assert.Equal(Conf.cMMC, cer.crb0.Length);
        // Writing cMMC + 1 entries wraps once, so slot 0 holds the last value and crbi points at
        // slot 1.
        Assert.Equal(1, cer.crbi);
        Assert.Equal(Conf.cMMC + 1, cer.crsi);
        Assert.Equal(Conf.cMMC.ToString(), cer.crb0[0]);
        Assert.Equal("1", cer.crb0[1]);
    }
}
