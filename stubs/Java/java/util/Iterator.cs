// Stand-in for IKVM's java.util.Iterator: walks a Java collection one element at a time.
namespace java.util
{
    public interface Iterator
    {
        bool hasNext();
        object next();
    }
}
