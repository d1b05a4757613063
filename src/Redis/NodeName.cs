namespace Allevik.FrameWorkCore.Redis
{
    public class NodeName
    {
        /// <summary>
        /// Fixed Redis node names, shared as static read-only strings.
        /// </summary>
        public static readonly string Default = "default";
        public static readonly string DIC_CACHE = "dic_cache";
        public static readonly string CFG_CACHE = "cfg_cache";
        public static readonly string ORDER_CACHE = "order_cache";
    }
}
