// Stand-in for Silverlight's System.Net.WebClient: reads file: and http(s): addresses, a relative
// one against the application's source; progress and completion come through the dispatcher.
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace System.Net
{
    public delegate void DownloadStringCompletedEventHandler(object sender, DownloadStringCompletedEventArgs e);
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);
    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);

    public class DownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DownloadStringCompletedEventArgs(string result, Exception error, object userState) : base(error, false, userState) { Result = result; }
        public string Result { get; }
    }

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal OpenReadCompletedEventArgs(Stream result, Exception error, object userState) : base(error, false, userState) { Result = result; }
        public Stream Result { get; }
    }

    public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DownloadProgressChangedEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState) { }
    }

    public class WebClient
    {
        const int Block = 16384;
        static readonly HttpClient Http = new HttpClient();

        public bool IsBusy { get; private set; }
        public event DownloadStringCompletedEventHandler DownloadStringCompleted;
        public event OpenReadCompletedEventHandler OpenReadCompleted;
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        public void DownloadStringAsync(Uri address, object userToken) =>
            Fetch(address, userToken, (data, error) => DownloadStringCompleted?.Invoke(this,
                new DownloadStringCompletedEventArgs(data == null ? null : Encoding.UTF8.GetString(data), error, userToken)));

        public void OpenReadAsync(Uri address) =>
            Fetch(address, null, (data, error) => OpenReadCompleted?.Invoke(this,
                new OpenReadCompletedEventArgs(data == null ? null : new MemoryStream(data), error, null)));

        internal static byte[] Read(Uri address)
        {
            if (!address.IsAbsoluteUri)
                address = new Uri(Application.Current.Host.Source, address);
            // File addresses are read here, where Silverlight's WebClient reaches only http and
            // https addresses.
            if (address.IsFile)
                return File.ReadAllBytes(address.LocalPath);
            if (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps)
                return Http.GetByteArrayAsync(address).GetAwaiter().GetResult();
            throw new NotSupportedException("The URI scheme " + address.Scheme + " is not served.");
        }

        // A missing file or address gives a WebException around a WebException; a scheme that is
        // not served, one around a NotSupportedException.
        void Fetch(Uri address, object userToken, Action<byte[], Exception> completed)
        {
            // A second call while IsBusy is still true starts another fetch here, where
            // Silverlight's WebClient throws NotSupportedException for concurrent operations.
            IsBusy = true;
            Dispatcher.Post(() =>
            {
                byte[] data = null;
                Exception error = null;
                try { data = Read(address); }
                catch (NotSupportedException ex) { error = new WebException("Cannot download " + address, ex); }
                catch (Exception ex) { error = new WebException("Not found: " + address, new WebException(ex.Message, ex)); }
                for (long received = 0; data != null && received < data.Length;)
                {
                    received = Math.Min(received + Block, data.Length);
                    var e = new DownloadProgressChangedEventArgs((int)(100 * received / data.Length), userToken);
                    Dispatcher.Post(() => DownloadProgressChanged?.Invoke(this, e));
                }
                Dispatcher.Post(() =>
                {
                    IsBusy = false;
                    completed(data, error);
                });
            });
        }
    }
}
