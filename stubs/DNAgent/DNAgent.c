/*
 * Stand-in for DNAgent.dll, the agent's native profiler, which is a host and not rebuilt here.
 * It holds only the calling thread's context version: NCV() answers it as Cer expects (-1, not in
 * a transaction, until set), and SCV() sets it in place of the agent starting or ending a
 * transaction; only the tests and the example call SCV.
 */
#include <stdint.h>

static _Thread_local int64_t contextVersion = -1;

int64_t NCV(void)
{
    return contextVersion;
}

void SCV(int64_t version)
{
    contextVersion = version;
}
