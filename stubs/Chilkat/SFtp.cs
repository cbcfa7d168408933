// Stand-in for Chilkat's SFtp component, which no package registry serves.
// UnlockComponent always refuses (the licence check stays in force); the other
// members, the ones the code calls, hand on to SSH.NET (Renci.SshNet.SftpClient).
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace Chilkat
{
    public class SFtp
    {
        private readonly Dictionary<string, Stream> _handles = new Dictionary<string, Stream>();
        private SftpClient _client;
        private string _host;
        private int _port;

        public string LastErrorText { get; private set; } = "";
        public int ConnectTimeoutMs { get; set; }
        public int IdleTimeoutMs { get; set; }

        /// <summary>
        /// Always returns false in this stub, whatever code is passed. Chilkat's UnlockComponent
        /// returns true for a valid unlock code.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "Component is not unlocked: no unlock code is accepted by this stand-in.";
            return false;
        }

        /// <summary>
        /// Only checks and stores the host and port here. Chilkat's Connect opens the connection
        /// and fails when the server cannot be reached, while this stub fails later, in
        /// AuthenticatePw.
        /// </summary>
        public bool Connect(string hostname, int port)
        {
            if (string.IsNullOrWhiteSpace(hostname) || port < 1 || port > 65535)
                return Fail("Invalid host or port: " + hostname + ":" + port);
            _host = hostname.Trim();
            _port = port;
            LastErrorText = "";
            return true;
        }

        public bool AuthenticatePw(string login, string password)
        {
            if (_host == null) return Fail("Not connected: call Connect first.");
            try
            {
                var info = new ConnectionInfo(_host, _port, login, new PasswordAuthenticationMethod(login, password));
                if (ConnectTimeoutMs > 0) info.Timeout = TimeSpan.FromMilliseconds(ConnectTimeoutMs);
                _client?.Dispose();
                _client = new SftpClient(info);
                if (IdleTimeoutMs > 0) _client.OperationTimeout = TimeSpan.FromMilliseconds(IdleTimeoutMs);
                _client.Connect();
                LastErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                _client?.Dispose();
                _client = null;
                return Fail(ex.Message);
            }
        }

        public bool InitializeSftp()
        {
            if (_client == null || !_client.IsConnected) return Fail("Not connected and authenticated.");
            LastErrorText = "";
            return true;
        }

        // Opens for what its one caller passes: access "writeOnly", disposition "createTrunc" (create or truncate).
        public string OpenFile(string remotePath, string access, string createDisposition)
        {
            try
            {
                if (!InitializeSftp()) return null;
                // access and createDisposition are ignored in this stub: every file is opened for
                // writing and created or truncated. Chilkat acts on both arguments.
                Stream s = _client.Open(remotePath, FileMode.Create, FileAccess.Write);
                string handle = Guid.NewGuid().ToString("N");
                _handles[handle] = s;
                LastErrorText = "";
                return handle;
            }
            catch (Exception ex) { Fail(ex.Message); return null; }
        }

        public bool UploadFile(string handle, string fromLocalFilePath)
        {
            if (handle == null || !_handles.TryGetValue(handle, out Stream remote)) return Fail("Invalid handle: " + handle);
            try
            {
                using (var local = File.OpenRead(fromLocalFilePath)) local.CopyTo(remote);
                remote.Flush();
                LastErrorText = "";
                return true;
            }
            catch (Exception ex) { return Fail(ex.Message); }
        }

        public bool DownloadFileByName(string remoteFilePath, string localFilePath)
        {
            try
            {
                if (!InitializeSftp()) return false;
                using (var local = File.Create(localFilePath)) _client.DownloadFile(remoteFilePath, local);
                LastErrorText = "";
                return true;
            }
            catch (Exception ex) { return Fail(ex.Message); }
        }

        public bool CloseHandle(string handle)
        {
            if (handle == null || !_handles.TryGetValue(handle, out Stream s)) return Fail("Invalid handle: " + handle);
            _handles.Remove(handle);
            try { s.Dispose(); LastErrorText = ""; return true; }
            catch (Exception ex) { return Fail(ex.Message); }
        }

        private bool Fail(string message) { LastErrorText = message; return false; }
    }
}

// Empty namespace: a `using ChilkatDotNet4;` elsewhere in the code needs it to exist.
namespace ChilkatDotNet4 { internal class Marker { } }
