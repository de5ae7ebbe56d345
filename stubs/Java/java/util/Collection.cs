// Stand-in for IKVM's java.util.Collection: a group of elements that hands out an Iterator.
namespace java.util
{
    public interface Collection
    {
        Iterator iterator();
    }
}
