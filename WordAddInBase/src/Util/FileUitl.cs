using System.IO;

namespace WordAddInBase.Util
{
    public static class FileUitl
    {
        /// <summary>
        /// 删除指定路径的文件，文件存在则删除，不存在则返回。
        /// </summary>
        /// <param name="file">文件路径</param>
        public static void SafeDelete(string file)
        {
            // File.Delete does not throw for a missing file; every other failure (locked file, no
            // access, bad path) is swallowed too.
            try
            {
                File.Delete(file);
            }
// ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
        }
    }
}
