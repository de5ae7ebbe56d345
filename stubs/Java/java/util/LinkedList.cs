// Stand-in for IKVM's java.util.LinkedList.
namespace java.util
{
    public class LinkedList : AbstractList
    {
    }
}
