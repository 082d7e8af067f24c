/* Stand-in for Windows' kernel32.dll SetEnvironmentVariable, which TypeMockStartTask calls
 * through P/Invoke; TypeMock.NAntBuild.dll.config maps that entry here. It sets the variable
 * in this process with setenv(), or removes it when the value is null. */
#include <stdlib.h>

int SetEnvironmentVariable(const char *name, const char *value)
{
    return (value ? setenv(name, value, 1) : unsetenv(name)) == 0;
}
