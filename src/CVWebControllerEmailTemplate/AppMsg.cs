// Stand-in for the larger program's list property levels that the controller names.
namespace AppMsg
{
    /// <summary>
    /// Handlers test level &lt; DisplayAllProperties, so this order decides what is hidden.
    /// </summary>
    public enum ListPropertyLevels { DisplayDefaultProperties, DisplayAllProperties }
}
