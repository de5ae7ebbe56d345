// Stand-in for IKVM's java.lang.Exception: Java's checked exception, which IKVM turns into a .NET exception.
namespace java.lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}
