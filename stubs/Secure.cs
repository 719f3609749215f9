// Stand-in for the licence check: no licence server or key scheme can be had here, so this copy
// is always an unregistered trial and its saved pictures go through the trial watermark.
namespace CartoonizePainter
{
    public enum ApplicationStat
    {
        Registered,
        Trial
    }

    public class Secure
    {
        public static readonly Secure Instance = new Secure();

        public ApplicationStat IsRegistered
        {
            get { return ApplicationStat.Trial; }
        }
    }
}
