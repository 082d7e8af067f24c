// Stand-in for the mocking engine's MockManager: only its Version, "a,b,c,d" as the engine
// reports it, computed from this assembly's version.
namespace TypeMock
{
    public static class MockManager
    {
        public static string Version
        {
            get { return typeof(MockManager).Assembly.GetName().Version.ToString().Replace('.', ','); }
        }
    }
}
