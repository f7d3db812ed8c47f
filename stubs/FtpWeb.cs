// Stand-in for OBNELIN_CA_SHOW.FtpWeb, the maker's FTP client, which is not part of this project:
// a small working client on FtpWebRequest. Download fetches ftp://<ip>/<remotePath>/<remoteFile>
// and saves it as <localDir>\<localName>; on any failure no file is left and the error is "Error".
using System;
using System.IO;
using System.Net;

namespace OBNELIN_CA_SHOW
{
    public class FtpWeb
    {
        private string ftpURI;
        private string ftpUserID;
        private string ftpPassword;

        public FtpWeb(string FtpServerIP, string FtpRemotePath, string FtpUserID, string FtpPassword)
        {
            ftpURI = "ftp://" + FtpServerIP + "/" + FtpRemotePath + "/";
            ftpUserID = FtpUserID;
            ftpPassword = FtpPassword;
        }

        public void Download(string filePath, string fileName, string localName, out string errorinfo)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(new Uri(ftpURI + fileName));
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                MemoryStream data = new MemoryStream();
                using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                using (Stream ftpStream = response.GetResponseStream())
                {
                    ftpStream.CopyTo(data);
                }
                Directory.CreateDirectory(filePath.Replace('\\', Path.DirectorySeparatorChar));
                File.WriteAllBytes(filePath + "\\" + localName, data.ToArray());
                errorinfo = "";
            }
            catch (Exception)
            {
                errorinfo = "Error";
            }
        }
    }
}
