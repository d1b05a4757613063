/*
 * Parses a uri string and returns the result as another IUri.
 */
namespace Allevik.FrameWorkCore.Router
{
    public interface IUri
    {
        IUri Parse(string uri);
    }
}
