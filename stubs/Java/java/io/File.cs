// Stand-in for IKVM's java.io.File: a path name.
namespace java.io
{
    public class File
    {
        private readonly string m_path;

        public File(string pathname) { m_path = pathname; }

        public string getAbsolutePath() { return System.IO.Path.GetFullPath(m_path); }

        /// <summary>Creates the file empty if it does not exist; true when it was created.</summary>
        public bool createNewFile()
        {
            if (System.IO.File.Exists(m_path)) return false;
            System.IO.File.Create(m_path).Dispose();
            return true;
        }
    }
}
