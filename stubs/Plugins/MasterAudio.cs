// Stand-in for the Master Audio plug-in: only its namespace, which two scripts name.
namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
    }
}
