namespace FairbrieftClient.UI
{
    /// <summary>
    /// The values are explicit. ALVAVEX is 0 and is the default value of this enum.
    /// </summary>
    public enum AppMode
    {
        ALVAVEX = 0,
        DATEVeG = 1
    }
}
