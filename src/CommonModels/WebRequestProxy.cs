namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// Plain holder: all three values stay null until assigned, with no checks.
    /// </summary>
    public class WebRequestProxy
    {
        /// <summary>
        /// IP Address
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// UserName
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
    }
}
