using SQLite;

namespace AlriRo.TelmeZa.Tables
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member 'FileType'
    /// <summary>
    /// Members take the implicit values 0, 1 and 2, so inserting or reordering them changes those
    /// values.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Splash Logo for the App
        /// </summary>        
        ApplicationSplashImage,
        /// <summary>
        /// Splash Logo for Tenant
        /// </summary>
        TenantSplashImage,
        /// <summary>
        /// App Icon for tenant
        /// </summary>
        TenantIcon
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member 'FileType'
}
