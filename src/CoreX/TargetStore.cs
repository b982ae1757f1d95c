/*
 * Store targets for cross promotion. Other is listed first, so it is the default value 0.
 */
namespace CoreX
{
    /// <summary>
    /// Enumeration of possible platform targets for cross promo
    /// </summary>
    public enum TargetStore
    {
		Other,
        AppStore,
        GooglePlay,
		AndroidAlt,		
        WpStore,
        WindowsStore
    }
}
