/* Stand-in for the iOS app's native side, not the app: GameManager's [DllImport("__Internal")]
   SendFriendFaceData lands here, built as lib__Internal.so beside the program. It keeps a copy of
   the last string, which the host's part reads back with GetLastFriendFaceData. */
#include <stdlib.h>
#include <string.h>

static char *last;

void SendFriendFaceData(const char *stringValue)
{
    free(last);
    last = stringValue ? strdup(stringValue) : NULL;
}

const char *GetLastFriendFaceData(void)
{
    return last;
}
