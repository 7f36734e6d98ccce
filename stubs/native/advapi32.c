/* Stand-in for the Windows advapi32.dll GetTokenInformation call of the Outlook DOI.
 * This machine has no UAC split token: every token is of TokenElevationTypeDefault. */
#include <stdint.h>

#define TokenElevationType 18
#define TokenElevationTypeDefault 1

int GetTokenInformation(intptr_t token, int infoClass, void *info, uint32_t length, uint32_t *returnLength)
{
    if (infoClass != TokenElevationType) return 0;
    if (returnLength) *returnLength = sizeof(int32_t);
    if (!info || length < sizeof(int32_t)) return 0;
    *(int32_t *)info = TokenElevationTypeDefault;
    return 1;
}
