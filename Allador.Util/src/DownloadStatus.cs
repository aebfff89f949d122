/*
 * Carries one snapshot of a download's progress (bytes, percent, current and peak speed, time
 * left) and of any unzip step, set once through the constructor.
 */
using System;

namespace Allador.Util
{
	public struct DownloadStatus
	{
		public readonly long BytesRetrieved;
		public readonly long TotalBytes;
		public readonly int PercentDownloaded;
		public readonly int KBps;
		public readonly int MaxKBps;
		/// <summary>
		/// Nullable, but the constructor always supplies a value, so it is null only on a default
		/// instance.
		/// </summary>
		public readonly TimeSpan? EstimatedTimeRemaining;
		/// <summary>
		/// Unlike the other fields this one is not readonly and can be changed after construction.
		/// </summary>
		public string UnzippingFile;
		public readonly int UnzipProgress;

		public DownloadStatus(long bytesRetrieved, long totalBytes, int percentDownloaded, int kbps, int maxKBps, TimeSpan estimatedTimeRemaining, string unzippingFile, int unzipProgress)
		{
			this.BytesRetrieved = bytesRetrieved;
			this.TotalBytes = totalBytes;
			this.PercentDownloaded = percentDownloaded;
			this.KBps = kbps;
			this.MaxKBps = maxKBps;
			this.EstimatedTimeRemaining = estimatedTimeRemaining;
			this.UnzippingFile = unzippingFile;
			this.UnzipProgress = unzipProgress;
		}
	}
}
