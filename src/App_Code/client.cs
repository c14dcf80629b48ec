/*
 * Reads an FTP folder at the URL given to the constructor, signing each request in with the stored
 * user and password. ListDirectory returns the folder's entry names, and GetDateTimestamp asks for
 * one entry's modification time. Each call opens its own request through Request and disposes the
 * response it gets back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

/// <summary>
/// An FTP folder: the names it lists and each file's modification time.
/// </summary>
public class client
{
    private string url, user, password;

    public client(string url, string user, string password)
    {
        this.url = url;
        this.user = user;
        this.password = password;
    }

    private FtpWebResponse Request(string address, string method)
    {
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(address);
        request.Credentials = new NetworkCredential(user, password);
        request.Method = method;
        return (FtpWebResponse)request.GetResponse();
    }

    public string[] ListDirectory()
    {
        List<string> names = new List<string>();
        using (FtpWebResponse response = Request(url, WebRequestMethods.Ftp.ListDirectory))
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Blank lines in the listing are skipped, so an empty folder gives an empty array.
                if (line != "") names.Add(line);
            }
        }
        return names.ToArray();
    }

    public DateTime GetDateTimestamp(string name)
    {
        // The name is appended to the URL as it stands, so the URL needs a trailing slash for this
        // to address a file inside the folder.
        using (FtpWebResponse response = Request(url + name, WebRequestMethods.Ftp.GetDateTimestamp))
        {
            return response.LastModified;
        }
    }
}
