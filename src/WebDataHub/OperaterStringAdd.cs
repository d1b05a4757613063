/*
 * Concatenates two strings; a null operand counts as empty text.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    public class OperaterStringAdd : IOperater<string, string, string>
    {
        public string DoOperater(string left, string right)
        {
            return $"{left}{right}";
        }
    }
}
