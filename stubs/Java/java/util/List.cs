// Stand-in for IKVM's java.util.List (the Java list interface as seen from .NET): called members only.
namespace java.util
{
    public interface List : Collection
    {
        int size();
        object get(int index);
        bool add(object o);
    }
}
