/* Stand-in for the engine's native profiler, MockWeaver.dll and ProfileLinker.dll: the build
 * compiles this file with gcc into both file names. Their COM self-registration entry points
 * only answer S_OK; the real profiler is not rebuilt. */
int DllRegisterServer(void) { return 0; }
int DllUnregisterServer(void) { return 0; }
