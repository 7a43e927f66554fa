/*
 * Holds the app-wide IConfig instance, settable by any caller.
 */
namespace IxsaZo
{
    public static class Config
    {
        public static IConfig Instance { get; set; }
    }
}
