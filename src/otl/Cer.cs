/*
 * Ring buffer of recent log events, one per thread through OTL, tied to a context version read
 * from the native NCV call. doACE filters by level, ends the current transaction and starts a new
 * one when the version changes, then lazily allocates parallel arrays and writes one slot per
 * event. crbi is the write slot and wraps at capacity, while crsi counts stored events without
 * wrapping. crti holds the crsi value where the current transaction began, or -1. With Conf.cPTL
 * set, events outside a context are dropped and each transaction end wipes the buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace com.priverix.bugtale.agent.otl
{
    class Cer
    {
        private const string DN_AGENT_DLL = "DNAgent.dll";
        private const long INVALID_TRANSACTION_INDEX = -1;
        private const long NOT_IN_CONTEXT = -1;

        internal long cvOnThread;
        internal int crbMC = 0;
        internal long[] crbTS = null;
        internal string[] crbLN = null;
        internal int[] crbLL = null;
        internal sbyte[] crbPI = null;
        internal object[] crb0 = null;
        internal object[] crb1 = null;
        internal object[] crb2 = null;
        internal object[] crb3 = null;
        internal int[] crbXOC = null;
        internal int crbi;
        internal long crsi;
        internal long crti;
        internal long msbUuid;
        internal long lsbUuid;

        [DllImport(DN_AGENT_DLL, EntryPoint="NCV")]
        private static extern long NCV();

        internal void doACE(String loggerName, sbyte providerId, int level, int extraObjectCount, object obj0, object obj1, object obj2, object obj3)
        {
            // Levels below Conf.cMLL are dropped before the native call; with cMLL 0 only negative
            // levels are skipped.
            if (Conf.cMLL > level)
            {
                return;
            }

            long currentContextVersion = NCV();
            // A change of version always ends the old transaction first; a change to -1 starts no
            // new one.
            if (currentContextVersion != cvOnThread)
            {
                onTransactionEnd();
                if (currentContextVersion != NOT_IN_CONTEXT)
                {
                    onTransactionStart(currentContextVersion);
                }
            }

            if (Conf.cPTL && (currentContextVersion == NOT_IN_CONTEXT))
            {
                return;
            }

            // Arrays are allocated only when an event is actually stored, so filtered threads
            // allocate nothing.
            if (crb0 == null)
            {
                initialize();
            }

            crbLN[crbi] = loggerName;
            crbTS[crbi] = CurrentTimeGetter.NowMillis;
            crbLL[crbi] = level;
            crbPI[crbi] = providerId;
            crbXOC[crbi] = extraObjectCount;
            // Only a string is kept as is; any other object is stored as its ToString text, and
            // null stays null.
            if (obj0 != null)
            {
                if (obj0 is String)
                {
                    crb0[crbi] = obj0;
                }
                else
                {
                    crb0[crbi] = obj0.ToString();
                }
            }
            else
            {
                crb0[crbi] = null;
            }

            handleExtraObjects(obj1, obj2, obj3, extraObjectCount);

            // With 250 slots, writing slot 249 sends crbi back to 0, so the next event overwrites
            // the oldest; crsi keeps rising to 250.
            crbi++;
            crsi++;

            if (crbi >= crb0.Length)
            {
                crbi = 0;
            }
        }

        private void handleExtraObjects(object obj1, object obj2, object obj3, int extraObjectCount)
        {
            // A negative count comes from OTL's array overload, so obj1 must then be an object[].
            bool obj1IsArray = (obj1 != null) && (extraObjectCount < 0);
            if (obj1IsArray)
            {
                Object[] obj1Array = (Object[])obj1;
                String[] stringArray = new String[obj1Array.Length];
                int stringArrayI = 0;
                crb1[crbi] = stringArray;
                foreach (var obj1Object in obj1Array)
                {
                    if (obj1Object == null)
                    {
                        // Null array elements become empty strings, unlike null single objects,
                        // which stay null.
                        stringArray[stringArrayI++] = "";
                    }
                    else
                    {
                        stringArray[stringArrayI++] = obj1Object.ToString();
                    }
                }
            }
            else
            {
                crb1[crbi] = obj1 != null ? obj1.ToString() : null;
            }
            crb2[crbi] = obj2 != null ? obj2.ToString() : null;
            crb3[crbi] = obj3 != null ? obj3.ToString() : null;
        }

        private void initialize()
        {
            crbMC = Conf.cMMC;
            crbTS = new long[crbMC];
            crbLN = new string[crbMC];
            crbLL = new int[crbMC];
            crbPI = new sbyte[crbMC];
            crbXOC = new int[crbMC];
            crb0 = new object[crbMC];
            crb1 = new object[crbMC];
            crb2 = new object[crbMC];
            crb3 = new object[crbMC];
            crbi = 0;
            crsi = 0;
            crti = INVALID_TRANSACTION_INDEX;

            // A random GUID split into two 64-bit halves identifies this buffer and is drawn again
            // on every initialization.
            byte[] guidBytes = Guid.NewGuid().ToByteArray();
            this.msbUuid = BitConverter.ToInt64(guidBytes, 0);
            this.lsbUuid = BitConverter.ToInt64(guidBytes, 8);

            cvOnThread = NOT_IN_CONTEXT;
        }

        private void reset()
        {
            // reset keeps crsi, so sequence numbers keep rising across transactions.
            safeClearArray(crbTS);
            safeClearArray(crbLN);
            safeClearArray(crbLL);
            safeClearArray(crbPI);
            safeClearArray(crbXOC);
            safeClearArray(crb0);
            safeClearArray(crb1);
            safeClearArray(crb2);
            safeClearArray(crb3);
            crbi = 0;
            crti = INVALID_TRANSACTION_INDEX;
        }

        private void safeClearArray(Array arr)
        {
            // The null check lets reset run when a transaction ends before the arrays exist.
            if (arr != null)
            {
                Array.Clear(arr, 0, arr.Length);
            }
        }

        private void onTransactionStart(long newContextVersion)
        {
            cvOnThread = newContextVersion;
            // crti becomes the sequence number of the first event this transaction will store.
            crti = crsi;
        }

        private void onTransactionEnd()
        {
            cvOnThread = NOT_IN_CONTEXT;
            crti = INVALID_TRANSACTION_INDEX;
            if (Conf.cPTL)
            {
                reset();
            }
        }
    }
}
