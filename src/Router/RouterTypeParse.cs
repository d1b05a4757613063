/*
 * Converts text to a RouterType by member name or number; text that fails to parse, null included,
 * gives Hash.
 */
namespace Allevik.FrameWorkCore.Router
{
    public class RouterTypeParse
    {
        public static RouterType Parse(string routerType)
        {
            RouterType tmpType = RouterType.Hash;
            if (!System.Enum.TryParse(routerType, out tmpType))
                tmpType = RouterType.Hash;
            return tmpType;
        }
    }
}
