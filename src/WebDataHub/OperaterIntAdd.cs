/*
 * Integer addition: DoOperater returns left plus right.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    public class OperaterIntAdd : IOperater<int, int, int>
    {
        public int DoOperater(int left, int right)
        {
            return left + right;
        }
    }
}
