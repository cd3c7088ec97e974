/*
 * Tracks the state of one Launcher run for callers to poll: running flag, outcome flags, progress
 * and a localized status line. Launcher calls OnInitialize at the start of Run, OnBegin once
 * availability is known, OnBeginProcessingFile per file and OnEnd when finishing, and OnCancel can
 * come at any time. Each status text is registered with its English default through LoadData right
 * before it is looked up.
 */
using DarkDownloader;
using DarkLocalization;

namespace DarkPatcher.Launcher
{
	public class LauncherStatus
	{
		public bool IsRunning { get; private set; }
		public string Status { get; private set;  }
		public float Progress { get; private set; }
		public bool IsApplicationAvailable { get; private set; }
		/// <summary>
		/// HasFailed, HasBeenCanceled and HasSucceed describe how the run ended, while IsCanceled
		/// records the request and is checked during the run.
		/// </summary>
		public bool HasFailed { get; private set; } // If result was unexpected
		public bool HasBeenCanceled { get; private set; }
		public bool IsCanceled { get; private set; } // If was canceled
		public bool HasSucceed { get; private set; } // If result was expected
		public bool Modified { get; private set; }

		public DarkDownloaderStatus DownloaderStatus { get; private set; }

		public LauncherStatus()
		{
			IsRunning = false;
		}

		public void OnInitialize(DarkDownloaderStatus downloaderStatus)
		{
			DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-INITIALIZE-STATUS]", "Initializing." });
			Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-INITIALIZE-STATUS"];

			DownloaderStatus = downloaderStatus;

			Progress = 0;

			IsRunning = true;

			IsCanceled = false;
			HasBeenCanceled = false;
			HasFailed = false;
			HasSucceed = false;
			Modified = false;

			IsApplicationAvailable = false;
		}

		public void OnBegin(bool isApplicationAvailable)
		{
			IsApplicationAvailable = isApplicationAvailable;
		}

		public void OnCancel()
		{
			IsCanceled = true;
		}

		/// <summary>
		/// Launcher never calls this; Modified is cleared only by OnInitialize.
		/// </summary>
		public void OnModify()
		{
			Modified = true;
		}

		/// <summary>
		/// Progress is forced to 1 whatever the outcome. The text follows a fixed priority: not
		/// available, then failed, then canceled, then succeeded. With all three flags false, the
		/// previous text stays.
		/// </summary>
		public void OnEnd(bool hasSucceed , bool hasFailed , bool hasBeenCanceled)
		{
			HasSucceed = hasSucceed;
			HasBeenCanceled = hasBeenCanceled;
			HasFailed = hasFailed;

			Progress = 1;

			IsRunning = false;
			
			if (!IsApplicationAvailable)
			{
				DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-APPNOTAVAILABLE-STATUS]", "Application is currently not available." });
				Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-APPNOTAVAILABLE-STATUS"];
			}
			else if (HasFailed)
			{
				DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-FAILED-STATUS]", "Patcher has failed." });
				Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-FAILED-STATUS"];
			}
			else if (HasBeenCanceled)
			{
				DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-CANCELED-STATUS]", "Patcher has been canceled." });
				Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-CANCELED-STATUS"];
			}
			else if (HasSucceed)
			{
				DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-SUCCEED-STATUS]", "Ready!" });
				Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-SUCCEED-STATUS"];
			}
		}

		/// <summary>
		/// The arguments fill the placeholders in the default text. File index 2 of 5 named a.dll
		/// shows Processing a.dll - 3 out of 5., and Progress is 2/5 = 0.4. Run calls this only
		/// inside its loop, so filesAmount is at least 1.
		/// </summary>
		public void OnBeginProcessingFile(int fileNumber, int filesAmount  , string fileName)
		{
			DarkLocalization.DarkLocalization.Instance.LoadData(new[] { "[DARKLAUNCHER-BEGINPROCESSINGFILE-STATUS]", "Processing {2} - {0} out of {1}." });
			Status = DarkLocalization.DarkLocalization.Instance["DARKLAUNCHER-BEGINPROCESSINGFILE-STATUS", fileNumber+1, filesAmount , fileName];
			Progress = (float)fileNumber / filesAmount;
		}
	}
}
