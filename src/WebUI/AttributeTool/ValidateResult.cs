/*
 * Result returned by ValidateAttribute.Validate: a Flag and a Message.
 */
namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class ValidateResult
    {
        public bool Flag { get; set; }
        public string Message { get; set; }
    }
}
