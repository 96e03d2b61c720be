/*
 * Static holders for the core, analytics and tenant helper objects, built once when the class is
 * first used.
 */
using Sybebex;
namespace AlriRo.AppInfo
{
    static class AppC
    {
        public static DroidCore core { get; } = new DroidCore();

        public static DroidAnalytics Analytics { get; } = new DroidAnalytics();

        public static TenantUtility tenUtil { get; } = new TenantUtility();
    }
}
