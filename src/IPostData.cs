/*
 * Declares the COM-visible contract for posting data, querying status, license and time zone, and
 * encrypting payloads.
 */
using System.Runtime.InteropServices;
namespace SyraLin
{
    [ComVisible(true)]
    public interface IPostData
    {
        string PostData(string url, string data, string apiPath);

        string GetStatus(string url);
        string AutorizeUser(string url, string userID, string password);
        string GetTimeZone(string url, string userID, string password);
        string EncryptData(string data);
    }

}
