/*
 * Runs the WebRequestput transfer calls against a real FTP server, started as a python3 child
 * process on a free loopback port and shared by every test in the class through an xUnit class
 * fixture. Each test seeds the company config table through TestSession.Open and calls an upload
 * or a download. It then checks the session's gcErrormessage and the bytes that land in the served
 * folder or the local target. Local files are kept under the served folder, so the fixture's
 * disposal removes them too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ftpservertransfer;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>An FTP server on a free loopback port (Debian's python3-pyftpdlib), serving a new folder.</summary>
    public sealed class LocalFtpServer : IDisposable
    {
        /// <summary>
        /// Port the probe found free; the FTP server listens on it, and tests pass it as the upload
        /// and download port in their config rows.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// A fresh temp folder that the server serves as its root, so a remote path such as
        /// /bills/up.pdf maps to Folder/bills/up.pdf and tests can read and write it directly.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("sydalia-ftp-").FullName;
        private readonly Process moServer;

        public LocalFtpServer()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped again so the
            // child process can bind the same number.
            TcpListener loProbe = new TcpListener(IPAddress.Loopback, 0);
            loProbe.Start();
            Port = ((IPEndPoint)loProbe.LocalEndpoint).Port;
            loProbe.Stop();
            moServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -u ftpuser -P secret -d " + Folder)
                { RedirectStandardError = true, RedirectStandardOutput = true });
            // Both redirected streams are read asynchronously so the child never stalls on a full
            // pipe; the empty handler only discards error lines.
            moServer.ErrorDataReceived += (toSender, toArgs) => { };
            moServer.BeginErrorReadLine();
            moServer.BeginOutputReadLine();
            // Waits until the server accepts a connection. Each refused try sleeps 100 ms, for
            // about 100 tries, and the exception escapes once the tries run out or the child has
            // exited, so a server that cannot start fails the fixture instead of hanging it.
            for (int lnTry = 0; ; lnTry++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) when (lnTry < 100 && !moServer.HasExited) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and the wait lets the server release Folder
            // before it is deleted along with every file the tests left.
            moServer.Kill(true);
            moServer.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit builds one LocalFtpServer for all tests in this class and disposes it after the last
    /// one, so every test works on its own remote file names in the same served folder.
    /// </summary>
    public class FtpTests : IClassFixture<LocalFtpServer>
    {
        /// <summary>
        /// Holds every byte value once, from 255 down to 0, including 13 and 10, so any text-mode
        /// or line-ending conversion in a transfer changes the bytes and fails the equality checks.
        /// </summary>
        private static readonly byte[] maBinary = Enumerable.Range(0, 256).Select(n => (byte)(255 - n)).ToArray();
        private readonly LocalFtpServer moServer;

        public FtpTests(LocalFtpServer toServer) { moServer = toServer; }

        private string Config(string tcFirm, string tcComconfig, int tnPort, string tcForms = "NULL, NULL, NULL, NULL") =>
            "INSERT INTO ldo.xlmwfcompanyconfig (firmnumber, comconfig, uploadserver, uploadusername, uploadpassword, uploadport, formsserver, formsusername, formspassword, formsport, downloadserver, downloadusername, downloadpassword, downloadport) VALUES ('"
            + tcFirm + "', " + tcComconfig + ", '127.0.0.1', 'ftpuser', 'secret', " + tnPort + ", " + tcForms + ", '127.0.0.1', 'ftpuser', 'secret', " + tnPort + ");\n";

        /// <summary>A new local file name, in a folder that goes with the server.</summary>
        private string Local() => Path.Combine(Directory.CreateDirectory(Path.Combine(moServer.Folder, "local")).FullName, Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Each call writes the test bytes to a fresh local file, so every upload sends its own
        /// copy.
        /// </summary>
        private string Source()
        {
            string lcFile = Local();
            File.WriteAllBytes(lcFile, maBinary);
            return lcFile;
        }

        [Fact]
        public void Serverfileupload_puts_the_file_on_the_firms_ftp_server()
        {
            Velmera.branomex loSession = TestSession.Open(Config("001", "'Y'", moServer.Port));
            Directory.CreateDirectory(Path.Combine(moServer.Folder, "bills"));
            // The remote folder /bills/ is created under Folder first because the upload targets
            // it; the file must then arrive byte for byte.
            WebRequestput.Serverfileupload("/bills/", Source(), "up.pdf", loSession);
            Assert.Equal("OK", loSession.gcErrormessage);
            Assert.Equal(maBinary, File.ReadAllBytes(Path.Combine(moServer.Folder, "bills", "up.pdf")));
        }

        [Fact]
        public void Serverfiledownload_copies_a_binary_file_unchanged()
        {
            Velmera.branomex loSession = TestSession.Open(Config("001", "'Y'", moServer.Port));
            File.WriteAllBytes(Path.Combine(moServer.Folder, "down.bin"), maBinary);
            string lcTarget = Local();
            // With an empty folder and a full target path, the file lands exactly at lcTarget.
            WebRequestput.Serverfiledownload("", "/down.bin", "", lcTarget, loSession);
            Assert.Equal("OK", loSession.gcErrormessage);
            Assert.Equal(maBinary, File.ReadAllBytes(lcTarget));

            string lcFolder = Directory.CreateDirectory(Local()).FullName;
            // With a folder and a blank target name, the file is saved in that folder under the
            // remote file's name, down.bin.
            WebRequestput.Serverfiledownload("", "/down.bin", lcFolder, " ", loSession);
            Assert.Equal(maBinary, File.ReadAllBytes(Path.Combine(lcFolder, "down.bin")));
        }

        [Fact]
        public void Serverfileupload_sends_to_the_forms_server_and_takes_the_licensed_firms_server_from_its_own_dataconfig()
        {
            // The forms server is on port 22, where no FTP server listens here. The file still
            // reaches the firm's server on the test port, while gcErrormessage carries the upload
            // failure.
            Velmera.branomex loSession = TestSession.Open(Config("001", "'Y'", moServer.Port, "'127.0.0.1', 'ftpuser', 'secret', 22"));
            WebRequestput.Serverfileupload("/", Source(), "forms.pdf", loSession);
            Assert.Equal("LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER", loSession.gcErrormessage);
            Assert.True(File.Exists(Path.Combine(moServer.Folder, "forms.pdf")));

            // Firm 555 has a NULL comconfig, and its server columns are rewritten to the reserved
            // .invalid name, which never resolves. Firm 002 has 'Y' on port 21 and an unresolvable
            // dataconfig. Because the upload for 555 still reaches the test server, its host came
            // from 555's own dataconfig and its port from 555's row.
            loSession = TestSession.Open(Config("555", "NULL", moServer.Port).Replace("'127.0.0.1'", "'nohost.invalid'") + Config("002", "'Y'", 21) + @"
UPDATE ldo.xlmwfcompanyconfig SET dataconfig = 'nohost.invalid' WHERE firmnumber = '002';
UPDATE ldo.xlmwfcompanyconfig SET dataconfig = '127.0.0.1' WHERE firmnumber = '555';
INSERT INTO ldo.xlmwfmodelevent (firmnumber, modelevent) VALUES ('002', 'LLIC010');
INSERT INTO ldo.xlmwfmodelevent (firmnumber, modelevent) VALUES ('555', 'LLIC010');
");
            loSession.gcFirmnumber = "555";
            WebRequestput.Serverfileupload("/", Source(), "licensed.pdf", loSession);
            Assert.Equal("OK", loSession.gcErrormessage);
            Assert.True(File.Exists(Path.Combine(moServer.Folder, "licensed.pdf")));

            // This is firm 555 again, without the dataconfig and model event rows but with a forms
            // entry on port 22: the file lands on the test server, and the message reports the
            // failed upload.
            loSession = TestSession.Open(Config("555", "NULL", moServer.Port, "'127.0.0.1', 'ftpuser', 'secret', 22"));
            loSession.gcFirmnumber = "555";
            WebRequestput.Serverfileupload("/", Source(), "licensed2.pdf", loSession);
            Assert.Equal("LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER", loSession.gcErrormessage);
            Assert.True(File.Exists(Path.Combine(moServer.Folder, "licensed2.pdf")));
        }

        [Fact]
        public void A_config_row_without_credentials_stops_both_transfers()
        {
            // A NULL comconfig stops both directions with the same message, and nothing reaches
            // the server.
            Velmera.branomex loSession = TestSession.Open(Config("001", "NULL", moServer.Port));
            WebRequestput.Serverfileupload("/", Source(), "none.pdf", loSession);
            Assert.Equal("LIC.707U - NO ACCESS CREDENTIALS", loSession.gcErrormessage);
            WebRequestput.Serverfiledownload("", "/none.pdf", "", Local(), loSession);
            Assert.Equal("LIC.707U - NO ACCESS CREDENTIALS", loSession.gcErrormessage);
            Assert.False(File.Exists(Path.Combine(moServer.Folder, "none.pdf")));
        }

        [Fact]
        public void The_sftp_transfers_end_at_the_refused_licence()
        {
            // The config uses port 22. The direct SFTP call fails with the generic upload message,
            // and the log records the component as not unlocked. Per these expectations, the
            // port-22 upload ends the same way, while the download passes the unlock error itself
            // through.
            Velmera.branomex loSession = TestSession.Open(Config("001", "'Y'", 22));
            WebRequestput.CopyFileusingSFTP("/out", Source(), "sftp.pdf", 22, "127.0.0.1", "ftpuser", "secret", loSession);
            Assert.Equal("LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER", loSession.gcErrormessage);
            Assert.Contains("not unlocked", TestSession.ErrorLog(loSession));
            WebRequestput.Serverfileupload("/", Source(), "sftp.pdf", loSession);
            Assert.Equal("LIC.707U - UNSUCCESSFUL UPLOAD OF FILE TO SERVER", loSession.gcErrormessage);
            WebRequestput.Serverfiledownload("", "/sftp.pdf", "", Local(), loSession);
            Assert.StartsWith("Error Unlocking Component ", loSession.gcErrormessage);
        }

        [Fact]
        public void A_failed_transfer_reports_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(Config("001", "'Y'", moServer.Port));
            // Asking for a file that is not on the server draws FTP reply 550. The message wraps
            // the server text and adds the class, the method and a positive line number on a line
            // of its own.
            WebRequestput.Serverfiledownload("", "/missing.bin", "", Local(), loSession);
            Assert.Matches(@"^PROJECT - .*550.*\r?\nFailed in Class WebRequestput Method Serverfiledownload at Line [1-9]\d*$", loSession.gcErrormessage);
        }
    }
}
