using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Allador.Util;
using Lorlaria.Data;
using Lorlaria.Interop;
using GlobalCommon;
using DalviLin.Runtime;
using DalviLin.Data;
using DalviLin.Viewers;
using DalviLin.WCF;

namespace ObviRix.Academic
{
	/// <summary>
	/// Class for conveniently launching Certification Exams.
	/// </summary>
	public class CertificationExamLauncher
	{
		internal CertificationExam SelectedCertificationExam;
		internal ExamResults Results;
		internal ContentSource ContentSource;
		internal Exam ExamData;
		internal string ExamFilePath;
		internal Dispatcher Dispatcher;
		internal DownloadProgress DownloadProgressView;
		internal List<Product> PendingProducts;

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificationExamLauncher"/> class.
		/// </summary>
		/// <param name="certificationExam">The certification exam.</param>
		/// <param name="results">The results of the Exam.</param>
		/// <param name="dispatcher">The application Dispatcher.</param>
		/// <param name="downloadProgress">The control for displaying download progress.</param>
		public CertificationExamLauncher (CertificationExam certificationExam, ExamResults results,
			Dispatcher dispatcher, DownloadProgress downloadProgress)
		{
			if (certificationExam == null || results == null || dispatcher == null || downloadProgress == null)
				throw new ArgumentException ();
			this.SelectedCertificationExam = certificationExam;
			this.Results = results;
			this.Dispatcher = dispatcher;
			this.DownloadProgressView = downloadProgress;
		}

		/// <summary>
		/// Shared across all launchers so that one student can have only one launch in progress;
		/// every exit path, whether failure or completion, must remove the student's Guid, or later
		/// launches for that student are silently ignored.
		/// </summary>
		internal static List<Guid> ActiveStudentGuids = new List<Guid> ();

		/// <summary>
		/// Launches the Exam.
		/// </summary>
		public void LaunchExam ()
		{
			if (!OrbisServer.Current.OrbisServerIsAccessible) {
				System.Windows.Forms.MessageBox.Show (StringResources.ConnectToInternetToLaunchMessage, StringResources.OrbisCenterTitle,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				return;
			}
			// if in progress, return to prevent two launches
			if (ActiveStudentGuids.Contains (Results.StudentGuid)) {
				return;
			}
			else {
				ActiveStudentGuids.Add (Results.StudentGuid);
			}
			// set the url of the parent exam
			this.ExamFilePath = this.Results.LastSession.ExamForm.ExamName;
			// check if the session is valid
			this.Results.LastSession.IsDuringScheduledTime (new Action<bool> (
				delegate (bool valid) {
					// if the session is not valid
					if (!valid) {
						// Release the student before reporting, so the exam can be launched again
						// once the scheduled window opens.
						ActiveStudentGuids.Remove (Results.StudentGuid);
						// get local reference
						var session = this.Results.LastSession;
						// and launch message
						var message = string.Format (StringResources.ScheduledToStartMessage,
							session.ScheduledStartDateUtc.ToLocalTime (),
							session.ScheduledEndDateUtc.ToLocalTime ());
						this.Dispatcher.BeginInvoke (DispatcherPriority.Normal,
							(ThreadStart)(() => {
								System.Windows.Forms.MessageBox.Show (message, StringResources.OrbisCenterTitle,
									System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
							}));
					}
					else {
						var certification = this.Results.LastSession.CertificationExam.Certification;
						ManagedCollection<Product> p = certification.Products;
						// The handler is registered before Refresh so that the completion of this
						// refresh is not missed.
						p.InvokeOnRequestItemsCompleted(delegate (object sender, EventArgs e) {
							// Copy into a list of our own, because downloaded products are removed
							// from it one at a time.
							this.PendingProducts = new List<Product>(this.Results.LastSession.CertificationExam.Certification.RequiredSimPackages);

							if (PendingProducts.Count > 0) {
								DownloadSimPackage(PendingProducts[0]);
							}
							else {
								DetermineExamSource();
							}
						});
						certification.Products.Refresh(); // Force refresh just for certification.Products
					}
				})
			);
		}

		void DownloadSimPackage (Product product)
		{
			// overwrite the content source (for the outline file viewer session) in the RuntimeData
			RuntimeData.SetData ("CURRENT_OUTLINEFILE", product.OutlineFile);
			// create an http content source (for the conduit)
			// and set it to force a check with the server for new versions
			ContentRetriever.InitializeForDownload ();
			this.ContentSource = ContentRetriever.CurrentSource;
			this.ContentSource.ForceServerValidation = true;
			// acquire the relative path of the parent exam
			var relPathParent = this.ExamFilePath;
			// Walks up from the exam path until a folder named "Exam" is found, compared
			// case-insensitively, or the path runs out; with no such folder the package goes at
			// the top of the path.
			while (!string.IsNullOrEmpty (relPathParent) && string.Compare (Path.GetFileName (relPathParent), "Exam", true) != 0) {
				relPathParent = Path.GetDirectoryName (relPathParent); // go up one folder
			}
			// set the destination path
			relPathParent = Path.Combine (string.IsNullOrEmpty (relPathParent) ? "" : Path.GetDirectoryName (relPathParent),
				"ODT." + Path.ChangeExtension (product.OutlineFile, "Exam"));
			ContentRequestQueue.LockUI ();
			ContentRequestQueue.HTTPAccelerator = Accelerator.Current;
			ContentRetriever.RequestContent (this.ContentSource, relPathParent, relPathParent, "",
				this, delegate (ContentHandlerArgs args) {
					Dispatcher.BeginInvoke (DispatcherPriority.Normal,
					(ThreadStart)(() => {
						DownloadProgressView.Visibility = System.Windows.Visibility.Visible;
						DownloadProgressView.DoProgress (DownloadProgressView.AcceptableSender, args);
						
						switch (args.RetrievalStatus) {
							case RetrievalStatus.Accepted:
								// Packages download one after another: each accepted package is
								// removed and the next one requested, and only once the list is
								// empty is the exam content fetched.
								PendingProducts.Remove (product);
								if (PendingProducts.Count == 0) {
									DownloadProgressView.Visibility = System.Windows.Visibility.Collapsed;
									DetermineExamSource ();
								}
								else {
									DownloadSimPackage (PendingProducts[0]);
								}
								break;

							// Other statuses only update the progress display; this case ends the
							// launch, clearing the active flag and unlocking the UI locked before
							// the request.
							case RetrievalStatus.DidNotRetrieve:
								ActiveStudentGuids.Remove (this.Results.StudentGuid);
								ContentRequestQueue.UnlockUI ();
								System.Windows.Forms.MessageBox.Show (StringResources.MediaContentUnavailableMessage,
									StringResources.OrbisCenterTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
								Logger.Log (string.Format (Strings.LoggerErrorExamOutline, relPathParent, args.Exception));
								break;
						}
					}));
				}, ContentRequestPriority.Normal, true, false, true);
			}

		/// <summary>
		/// Uses the ContentSource set while downloading packages; when there are no packages it
		/// stays null here.
		/// </summary>
		void DetermineExamSource()
		{
			// Example: an exam path of "a/Exam/x.xml" gives "<cache>/Exam.Exam".
			var destPathParent = Path.Combine (WebCache.Root,
				Path.GetFileName (Path.GetDirectoryName (ExamFilePath))) + ".Exam";
			ContentRetriever.RequestContent (this.ContentSource, this.ExamFilePath, destPathParent,
				this.Results.LastSession.CertificationExam.Certification.ExamTitle,
				this, delegate (ContentHandlerArgs args) {
					Dispatcher.BeginInvoke (DispatcherPriority.Normal,
					(ThreadStart)(() => {
						DownloadProgressView.Visibility = System.Windows.Visibility.Visible;
						DownloadProgressView.DoProgress (DownloadProgressView.AcceptableSender, args);

						switch (args.RetrievalStatus) {
							case RetrievalStatus.Accepted:
								DownloadProgressView.Visibility = System.Windows.Visibility.Collapsed;
								// The exam title from the certification replaces whatever title
								// the loaded file carries.
								this.ExamData = Exam.Load (Paths.ExpandPath (args.ContentSource.ResolvedPath, this.ExamFilePath), false);
								this.ExamData.Title = this.SelectedCertificationExam.Certification.ExamTitle;
								LaunchExamSession ();
								break;

							case RetrievalStatus.DidNotRetrieve:
								ActiveStudentGuids.Remove (this.Results.StudentGuid);
								ContentRequestQueue.UnlockUI ();
								System.Windows.Forms.MessageBox.Show (StringResources.MediaContentUnavailableMessage,
									StringResources.OrbisCenterTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
								Logger.Log (string.Format (Strings.LoggerErrorExamPackage, ExamFilePath, destPathParent, args.Exception));
								break;
						}
					}));
				}, ContentRequestPriority.Normal, true, false, true);
			}

		/// <summary>
		/// Hides the client while the session runs; the completion callback restores it and
		/// releases the lock, the cached exam file and the active flag.
		/// </summary>
		void LaunchExamSession ()
		{
			ClientUI.HideApplication ();
			ExamLauncher.LaunchSession (User.Current, this.ExamData, this.Results.LastSession.ID,
				new ExamCompleteCallback (delegate (ExamScore score) {
					this.Dispatcher.BeginInvoke (DispatcherPriority.Normal,
						(ThreadStart)(() => {
							ActiveStudentGuids.Remove (this.Results.StudentGuid);
							WebCache.UnCacheFile (ExamFilePath);
							ContentRequestQueue.UnlockUI ();
							ClientUI.ShowApplication ();
							// Refreshes the sessions so the finished session's state shows.
							User.Current.AsStudent.ExamSessions.Refresh ();
						}));
				}));
		}
	}
}
