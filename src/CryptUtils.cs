using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

public static class CryptUtils
{
    /// <summary>
    /// Hashes the file off the main thread and calls back on the main thread with the lowercase hex MD5.
    /// </summary>
    public static void Md5FromFileAsyn(string path, Action<string> callback)
    {
        SynchronizationContext mainThread = SynchronizationContext.Current;
        ThreadPool.QueueUserWorkItem(state =>
        {
            string md5;
            using (MD5 hash = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").ToLower();
            }
            mainThread.Post(s => callback(md5), null);
        });
    }
}
