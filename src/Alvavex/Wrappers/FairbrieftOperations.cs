/*
 * Holds the four operation names as string constants that are passed verbatim to the library
 * through SetProperty.
 */
namespace Alvavex.Wrappers
{
    /// <summary>
    /// The values of FairbrieftProperties.Operation.
    /// </summary>
    public static class FairbrieftOperations
    {
        public const string Login = "Login";
        public const string Upload = "Upload";
        public const string SetSettings = "SetSettings";
        public const string Remove = "Remove";
    }
}
