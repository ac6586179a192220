/*
 * Version markers for news, plus an interface that supplies a link string.
 */
namespace FairbrieftClient.UI.News
{
    public enum NewsVersions { NONE, VER_3_11_0, ALWAYS, NEVER }
    internal interface IMoreInfoLink
    {
        string GetLink();
    }
}
