/*
 * Calls each IPostData method once against the server and prints each reply. The third argument is
 * encrypted first, and PostData sends that encrypted text, not the raw data, to the given API
 * path.
 */
using System;
using SyraLin;

namespace Example
{
    // Does a COM caller's part: Example <url> <apiPath> <data> <userID> <password>
    class Program
    {
        static void Main(string[] args)
        {
            IPostData cloud = new DataPostDll();
            string encrypted = cloud.EncryptData(args[2]);
            Console.WriteLine("EncryptData: " + encrypted);
            Console.WriteLine("PostData: " + cloud.PostData(args[0], encrypted, args[1]));
            Console.WriteLine("GetStatus: " + cloud.GetStatus(args[0]));
            Console.WriteLine("AutorizeUser: " + cloud.AutorizeUser(args[0], args[3], args[4]));
            Console.WriteLine("GetTimeZone: " + cloud.GetTimeZone(args[0], args[3], args[4]));
        }
    }
}
