/* Stand-in for the iOS app's native side: keeps the last string for the host. */
#include <stdlib.h>
#include <string.h>

static char *last;

void SendFriendFaceData(const char *stringValue)
{
    free(last);
    last = strdup(stringValue);
}

const char *GetLastFriendFaceData(void)
{
    return last;
}
