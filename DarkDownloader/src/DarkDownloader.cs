/*
 * Downloads a file from a URL through WebRequest to a local path, and resumes a partial local file
 * with an HTTP range request when the server's size is known. DarkDownloader.Download drives each
 * run. It resets DarkDownloaderStatus, has DarkDownloaderData.Create probe the size and open the
 * response, then copies the response stream into the file in a loop that can be throttled and
 * canceled. DarkDownloaderStatus holds the flags, progress and localized text that callers read,
 * and the static DarkDownloaderSettings.CurrentSettings is read afresh at each use. Download
 * returns null on success or a message string otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;

using DarkLogger;
using DarkLocalization;

namespace DarkDownloader
{
	public class DarkDownloader
	{
    /// <summary>
    /// Data for the latest run; the using block in Download disposes it, which closes its response
    /// while the field still refers to it.
    /// </summary>
    private DarkDownloaderData _downloaderData;

		/// <summary>
		/// Callers read this for progress and text; its flags also refuse a second run while one is
		/// active and carry a cancel request into the copy loop.
		/// </summary>
		public readonly DarkDownloaderStatus Status;
    
		public DarkDownloader ()
		{
			Status = new DarkDownloaderStatus ();
		}

    /// <summary>
    /// Only raises the request flag; the copy loop sees it on its next pass, ends the run as
    /// canceled, and Download returns its canceled message.
    /// </summary>
    public void Cancel ()
    {
      Status.OnCancel ();
    }

		/// <summary>
		/// Returns null on success, or a short message when the download is refused, canceled or
		/// fails; exceptions are logged and turned into a message, never rethrown.
		/// </summary>
		public string Download (string webPath, string destinationPath, bool redownload = false, bool silent = false)
		{
			try {
				// Returns before touching any status, so the running download keeps its flags and
				// text.
				if (Status.IsDownloading) {
					return "Downloader is already working";
				}

        DebugLogger.Instance.Log ("Starting download " + webPath + " to " + destinationPath + (redownload ? "(redownloading)" : string.Empty), true);

				// Must precede every path that can end the run, so flags left by an earlier run
				// are cleared and the loop's exit conditions start false.
				Status.BeforeBeginDownload (webPath, destinationPath);

        if (redownload && File.Exists (destinationPath)) {
          DebugLogger.Instance.Log ("Deleting download destination file (in order do redownload)", true);
          File.Delete (destinationPath);
        }

        // A bare name such as "file.bin" has no directory part, and this code treats that as a
        // failed run.
        string destinationPathDirectoryName = Path.GetDirectoryName (destinationPath);
        if (!string.IsNullOrEmpty (destinationPathDirectoryName)) {
          DebugLogger.Instance.Log ("Creating download destination file directory", true);
          Directory.CreateDirectory (destinationPathDirectoryName);
        } else {
          Status.OnEndDownload (true, false, silent);
          return "Cannot create directory for download destination path";
        }

				DebugLogger.Instance.Log ("Creating downloader data", true);
				// Create may delete the destination or measure it for resuming, so InitFileSize is
				// the count of bytes kept on disk; a request failure throws into the outer catch.
				_downloaderData = DarkDownloaderData.Create (webPath, destinationPath);
        Status.OnBeginDownload (_downloaderData.InitFileSize > 0, _downloaderData.WebFileSize, _downloaderData.InitFileSize, silent);

				using (DarkDownloaderData data = _downloaderData) {
          // With throttling on, each read takes at most one second's allowance of bytes; otherwise
          // the buffer is ReceiveBufferSize, 8192 bytes by default.
          Byte[] buffer = new Byte[DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond > 0 ? DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond : DarkDownloaderSettings.CurrentSettings.ReceiveBufferSize];

					// Starts at the resumed length so progress covers the part already on disk.
					long downloadedBytes = _downloaderData.InitFileSize;
					// Create has already deleted any file that cannot be resumed, so an existing
					// file is a valid prefix to append to, and CreateNew covers a fresh start.
					using (Stream destinationStream = new FileStream (destinationPath, (File.Exists (destinationPath)) ? FileMode.Append : FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite)) {
						do {
              // Ending the run here sets HasBeenCanceled, which stops the loop at its condition.
              if (Status.IsCanceled) {
                Status.OnEndDownload (false, true, silent);
              } else {
                DateTime currentTime = DateTime.Now;
                
                // Settings are read live, so a newly set positive limit resizes the buffer
                // mid-download; a return to 0 keeps the current size.
                if (DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond > 0 && buffer.Length != DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond) {
                  Array.Resize<Byte> (ref buffer, DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond);
                }

                // A read of 0 marks the end of the response, and also comes at once when the file
                // was already complete and DownloadStream is Stream.Null.
                int length = _downloaderData.DownloadStream.Read (buffer, 0, buffer.Length);
                if (length <= 0) {
                  break;
                }
                downloadedBytes += length;
                destinationStream.Write (buffer, 0, length);
                
                if (DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond > 0) {
                  int maximumBytesPerSecond = DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond;
                  // currentTime was taken before the read, so read time counts; for example, with
                  // a limit of 10000, 10000 bytes read after 0.2 s give 50000 B/s, so this spins
                  // until a full second has passed.
                  while (length / ((DateTime.Now - currentTime).TotalMilliseconds / 1000) > maximumBytesPerSecond) {
                    System.Threading.Thread.Sleep (0);
                  }
                }

                // Without a known web size TotalSize and Progress would be meaningless, so the
                // status is left unchanged.
                if (_downloaderData.IsProgressKnown) {
                  Status.OnDownloading (downloadedBytes, _downloaderData.WebFileSize, silent);
                }
              }

              // Yields the rest of the time slice to other threads on every pass.
              System.Threading.Thread.Sleep (0);
						} while (!Status.HasFailed && !Status.HasBeenCanceled);

						destinationStream.Close ();
					}
				}

        // The loop only exits through these flags or a zero-length read, and only the zero-length
        // read reaches the success path below.
        if (Status.HasFailed) {
          return "Unknown downloader error";
        }

        if (Status.HasBeenCanceled) {
          return "Download has been canceled";
        }

        Status.OnEndDownload (false, false, silent);

        DebugLogger.Instance.Log ("Successfuly downloaded file", true);
				return null;
			} catch (Exception exception) {
        // Any exception, including one from Create or from file access, ends the run as failed;
        // disposal by the using blocks has already closed the response.
        DebugLogger.Instance.Exception (exception, true);
        
				Status.OnEndDownload (true, false, silent);

				return "Exception has occured";
			}
		}
	}

	/// <summary>
	/// Process-wide settings; CurrentSettings can be replaced whole, and the downloader reads it at
	/// each use rather than caching it.
	/// </summary>
	[Serializable()]
  public class DarkDownloaderSettings
	{
		private static DarkDownloaderSettings _currentSettings;

		public static DarkDownloaderSettings CurrentSettings {
      get {
        // Created lazily with the field defaults below when nothing has been assigned.
        return _currentSettings != null ? _currentSettings : _currentSettings = new DarkDownloaderSettings ();
      }

      set {
        _currentSettings = value;
      }
    }

		public int DownloadBlockSize = 5000;
		/// <summary>
		/// 0 disables throttling; a positive value is a byte rate that also sets the read buffer
		/// size.
		/// </summary>
		public int MaximumBytesPerSecond = 0;
		public AuthenticationLevel AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
		/// <summary>
		/// Milliseconds, as WebRequest.Timeout expects; 100000 is 100 seconds.
		/// </summary>
		public int Timeout = 100000;
		public bool KeepAlive = true;
		public Version ProtocolVersion = HttpVersion.Version11;
		/// <summary>
		/// -1 leaves service point connections without a lease limit.
		/// </summary>
		public int ConnectionLeaseTimeout = -1;
		public int ConnectionLimit = ServicePointManager.DefaultConnectionLimit;
		public bool Expect100Continue = true;
		public int MaxIdleTime = ServicePointManager.MaxServicePointIdleTime;
		/// <summary>
		/// Used both as the unthrottled read buffer size in Download and as the service point
		/// receive buffer.
		/// </summary>
		public int ReceiveBufferSize = 8 * 1024;
		public bool UseNagleAlgorithm = true;

    public DarkDownloaderSettings () {}
	}

	/// <summary>
	/// Progress and text for one downloader; Download calls BeforeBeginDownload, then
	/// OnBeginDownload, then repeated OnDownloading, then OnEndDownload.
	/// </summary>
	public class DarkDownloaderStatus
	{
		public bool IsDownloading { get; private set; }
		public bool HasBeenCanceled { get; private set; }
    /// <summary>
    /// IsCanceled is the request set by Cancel; HasBeenCanceled is set only once the copy loop has
    /// ended the run on that request.
    /// </summary>
    public bool IsCanceled { get; private set; }
		public bool HasFailed { get; private set; }

		public string Status { get; private set; }

		public float Progress { get; private set; }

		public string WebPath { get; private set; }

		public string DestinationPath { get; private set; }

		public string FileName { get; private set; }

		public float DownloadSpeed { get; private set; }

		public float DownloadedSize { get; private set; }

		public float TotalSize { get; private set; }

    /// <summary>
    /// Time and byte count of the last speed update, the baseline for the next one.
    /// </summary>
    private DateTime _lastUpdate = DateTime.Now;
    private long _lastBytes = 0;

		public void BeforeBeginDownload (string webPath, string destinationPath)
		{
			IsDownloading = true;
			HasFailed = false;
			HasBeenCanceled = false;
      IsCanceled = false;

			Progress = 0f;

			WebPath = webPath;
			DestinationPath = destinationPath;
			FileName = Path.GetFileName (destinationPath);
		}

		public void OnBeginDownload (bool isResuming, long webFileSize, long resumeFileSize, bool silent)
		{
      if (!silent) {
        DarkLocalization.DarkLocalization.Instance.LoadData (new string[]{
        "[DARKDOWNLOADER-RESUME-STATUS]", "Resuming download for {2}.",
        "[DARKDOWNLOADER-START-STATUS]", "Starting download for {2}."}, true);

        // The arguments after the key run WebPath, DestinationPath, FileName, sizes, matching the
        // {0}, {1}, {2} placeholders of the default texts.
        Status = DarkLocalization.DarkLocalization.Instance [isResuming ? "DARKDOWNLOADER-RESUME-STATUS" : "DARKDOWNLOADER-START-STATUS", WebPath, DestinationPath, FileName, webFileSize, resumeFileSize];
      }

      // Resets the speed baseline so the first speed figure is measured from the start of this
      // download, whose byte counts begin at the resumed length.
      _lastUpdate = DateTime.Now;
      _lastBytes = resumeFileSize;
		}

		/// <summary>
		/// Updates at most once per second; an early return keeps the old baseline, so the next
		/// speed covers the whole span. For example, 1536000 bytes over 1.5 s give 1500 KB / 1.5 =
		/// 1000 KB/s.
		/// </summary>
		public void OnDownloading (long currentByteAmount, long webByteAmount, bool silent)
		{
			DateTime currentTime = DateTime.Now;
			TimeSpan currentSpan = currentTime - _lastUpdate;

			if (currentSpan.TotalMilliseconds <= 1000) {
				return;
			}

			long BytesPerSpan = currentByteAmount - _lastBytes;
			DownloadSpeed = (float)BytesPerSpan / 1024 / ((float)currentSpan.TotalMilliseconds / 1000);

			// Sizes are in megabytes, so 2097152 of 4194304 bytes show as 2.0 of 4.0 and Progress
			// becomes 0.5, displayed as "50%".
			DownloadedSize = (float)currentByteAmount / 1024 / 1024;
			TotalSize = (float)webByteAmount / 1024 / 1024;

			Progress = DownloadedSize / TotalSize;

      if (!silent) {
        DarkLocalization.DarkLocalization.Instance.LoadData (new string[]{
        "[DARKDOWNLOADER-DOWNLOADING-STATUS]", "Downloading {2} {5} - {3} out of {4} @ {6}."}, true);

        Status = DarkLocalization.DarkLocalization.Instance ["DARKDOWNLOADER-DOWNLOADING-STATUS", WebPath, DestinationPath, FileName, DownloadedSize.ToString ("0.0"), TotalSize.ToString ("0.0"), (Progress * 100).ToString ("0") + "%", DownloadSpeed.ToString ("0.0")];
      }

      _lastBytes = currentByteAmount;
      _lastUpdate = currentTime;
		}

    public void OnCancel ()
    {
      IsCanceled = true;
    }

		public void OnEndDownload (bool hasFailed, bool hasBeenCanceled, bool silent)
		{
			IsDownloading = false;
			// Set to 1 on failure and cancel too, so callers must check the flags to tell the
			// outcome.
			Progress = 1.0f;

			HasFailed = hasFailed;
			HasBeenCanceled = hasBeenCanceled;

      if (!silent) {
        DarkLocalization.DarkLocalization.Instance.LoadData (new string[]{
        "[DARKDOWNLOADER-FAILED-STATUS]", "Failed download for {2}.",
        "[DARKDOWNLOADER-FINISHED-STATUS]", "Finished download for {2}."}, true);

        Status = DarkLocalization.DarkLocalization.Instance [HasFailed || HasBeenCanceled ? "DARKDOWNLOADER-FAILED-STATUS" : "DARKDOWNLOADER-FINISHED-STATUS", WebPath, DestinationPath, FileName];
      }
		}
	}

	/// <summary>
	/// Thrown by GetRequest around any failure while creating or configuring a request, including
	/// an InvalidSettingsException.
	/// </summary>
	public class FailedWebRequestException : Exception
	{
		public FailedWebRequestException (string url, Exception innerException) :
			base ("Failed web request for " + url, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown when the request rejects the configured Timeout.
	/// </summary>
	public class InvalidSettingsException : Exception
	{
		public InvalidSettingsException (string invalidSetting, Exception innerException) :
			base ("Invalid web downloader setting " + invalidSetting, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown by DarkDownloaderData.Create for failures after the size probe; Download turns it
	/// into its generic exception message.
	/// </summary>
	public class FailedCreateDownloadDataException : Exception
	{
		public FailedCreateDownloadDataException (string webPath, string destinationPath, Exception innerException) :
			base ("Failed to create download data from " + webPath + " to " + destinationPath, innerException)
		{
		}
	}

	/// <summary>
	/// Opens the response for one run and decides how much of an existing destination file can be
	/// kept; Create is the only way to build it.
	/// </summary>
	class DarkDownloaderData : IDisposable
	{
		private DarkDownloaderData ()
		{
		}

		public long InitFileSize { get; private set; }

		public long WebFileSize { get; private set; }

    public bool IsProgressKnown {
      get {
        // GetFileSize gives -1 on failure, and ContentLength is -1 when the server sends no
        // length.
        return WebFileSize > -1;
      }
    }

		public Stream DownloadStream {
      get {
        // When the file on disk already matches the web size, nothing is left to read.
        if (InitFileSize == WebFileSize) {
          return Stream.Null;
        }

        return _stream != null ? _stream : _stream = _response.GetResponseStream ();
      }
    }

		private WebResponse _response;
		private Stream _stream;

		/// <summary>
		/// Throws for an HTTP 404 or an FTP connection-closed status; other responses pass.
		/// </summary>
		private static void ValidateResponse (WebResponse response, string url)
		{
			HttpWebResponse httpResponse = response as HttpWebResponse;
			if (httpResponse != null) {
				if (httpResponse.StatusCode == HttpStatusCode.NotFound) {
					throw new ArgumentException (string.Format ("Could not download \"{0}\" - a web page was returned from the web server.", url));
				}
			} else {
				FtpWebResponse ftpResponse = response as FtpWebResponse;
				if (ftpResponse != null) {
					if (ftpResponse.StatusCode == FtpStatusCode.ConnectionClosed) {
						throw new ArgumentException (string.Format ("Could not download \"{0}\" - FTP server closed the connection.", url));
					}
				}
			}
		}

		/// <summary>
		/// Makes a separate request only to read ContentLength, and returns -1 after logging on any
		/// failure.
		/// </summary>
		private static long GetFileSize (string url)
		{
			try {
        using (WebResponse response = GetRequest (url).GetResponse ()) {
          long size = response.ContentLength;
          response.Close ();
          
          return size;
        }
			} catch (Exception exception) {
        DarkLogger.DebugLogger.Instance.Exception (exception, true);
        DarkLogger.DebugLogger.Instance.Warning ("Failed to get file size for " + url, true);
        
				return -1;
			} 
		}

		/// <summary>
		/// Applies the current settings to a new request; any failure is wrapped in
		/// FailedWebRequestException.
		/// </summary>
		private static WebRequest GetRequest (string url)
		{
			try {
				WebRequest request = WebRequest.Create (url);

        request.AuthenticationLevel = DarkDownloaderSettings.CurrentSettings.AuthenticationLevel;
				try {
					request.Timeout = DarkDownloaderSettings.CurrentSettings.Timeout;
				} catch (Exception e) {
					throw new InvalidSettingsException ("Timeout", e);
				}

				// Keep-alive and service point settings exist only for HTTP requests.
				if (request is HttpWebRequest) {
					request.Credentials = CredentialCache.DefaultCredentials;
					(request as HttpWebRequest).KeepAlive = DarkDownloaderSettings.CurrentSettings.KeepAlive;
					(request as HttpWebRequest).ServicePoint.UseNagleAlgorithm = DarkDownloaderSettings.CurrentSettings.UseNagleAlgorithm;
					(request as HttpWebRequest).ServicePoint.Expect100Continue = DarkDownloaderSettings.CurrentSettings.Expect100Continue;

					// A rejected value in these blocks leaves that property at its prior value
					// without failing the request.
					try {
						(request as HttpWebRequest).ProtocolVersion = DarkDownloaderSettings.CurrentSettings.ProtocolVersion;
					} catch {
					}		

					try {
						(request as HttpWebRequest).ServicePoint.ConnectionLeaseTimeout = DarkDownloaderSettings.CurrentSettings.ConnectionLeaseTimeout;
					} catch {
					}		
						
					try {
						(request as HttpWebRequest).ServicePoint.ConnectionLimit = DarkDownloaderSettings.CurrentSettings.ConnectionLimit;
					} catch {
					}	

					try {
						(request as HttpWebRequest).ServicePoint.MaxIdleTime = DarkDownloaderSettings.CurrentSettings.MaxIdleTime;
					} catch {
					}	

					try {
						(request as HttpWebRequest).ServicePoint.ReceiveBufferSize = DarkDownloaderSettings.CurrentSettings.ReceiveBufferSize;
					} catch {
					}	
				}

				return request;
			}
			catch (Exception e) {
				throw new FailedWebRequestException (url, e);
			}
		}

		/// <summary>
		/// Closing the response also ends the stream taken from it.
		/// </summary>
		public void Dispose ()
		{
			_response.Close ();
		}
		public static DarkDownloaderData Create (string webPath, string destinationPath)
		{
			DarkDownloaderData data = new DarkDownloaderData ();
			
			// The size probe comes first because every resume decision below depends on it.
			data.WebFileSize = GetFileSize (webPath);
      
			try {
				WebRequest request = GetRequest (webPath);

				data._response = request.GetResponse ();

				ValidateResponse (data._response, webPath);
        
        // Without a known size a partial file cannot be checked, so the download starts over.
        if (!data.IsProgressKnown && File.Exists (destinationPath)) {
          File.Delete (destinationPath);
        }

        if (data.IsProgressKnown && File.Exists (destinationPath)) {
          // Range requests are used only for HTTP, so other schemes start over.
          if (!(data._response is HttpWebResponse)) {
            File.Delete (destinationPath);
          } else {
            data.InitFileSize = new FileInfo (destinationPath).Length;
            
            // A local file longer than the web file cannot be a prefix of it and is discarded.
            if (data.InitFileSize > data.WebFileSize) {
              File.Delete (destinationPath);
              data.InitFileSize = 0;
            } else if (data.InitFileSize < data.WebFileSize) {
              // For example, with a web size of 1000 and 400 bytes on disk, the first response is
              // closed and a new one requests bytes from 400 on, 600 bytes in all.
              data._response.Close ();

              request = GetRequest (webPath);
              (request as HttpWebRequest).AddRange (data.InitFileSize);
              data._response = request.GetResponse ();
              
              // A server that ignores the range sends the whole file, so the partial file is
              // dropped and that full response is used from zero.
              if ((data._response as HttpWebResponse).StatusCode != HttpStatusCode.PartialContent) {
                File.Delete (destinationPath);
                data.InitFileSize = 0;
              }
            }
          }
        }
        
				return data;
			}
			catch (Exception e) {
				// Closes a half-opened response before wrapping the error, since Download never
				// receives this object to dispose.
				if (data._response != null) {
					data._response.Close ();
				}
				throw new FailedCreateDownloadDataException (webPath, destinationPath, e);
			}
		}
	}
}
