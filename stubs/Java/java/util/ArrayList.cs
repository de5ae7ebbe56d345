// Stand-in for IKVM's java.util.ArrayList.
namespace java.util
{
    public class ArrayList : AbstractList
    {
    }
}
