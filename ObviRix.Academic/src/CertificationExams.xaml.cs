using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ObviRix.Academic
{
	/// <summary>
	/// Interaction logic for CertificationExams.xaml
	/// </summary>
	public partial class CertificationExams : IClosableControl, IVisibilityTransition
	{
		internal Teacher CurrentTeacher;

		internal bool NeedsRefresh;
		internal int PendingCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificationExams"/> class.
		/// </summary>
		public CertificationExams()
		{
			this.InitializeComponent();

			this.CurrentTeacher = User.Current.AsTeacher;

			CheckPanelsValidity();
		}

		/// <summary>
		/// Counts down one per product; the panels are validated only after every product's
		/// certifications are valid, whether already valid or refreshed asynchronously.
		/// </summary>
		void CheckPanelsValidity ()
		{
			// The count is set before the loop so that synchronous decrements and async callbacks
			// share one total.
			this.PendingCount = this.CurrentTeacher.User.Products.Count;

			// If the user has no products, let them see empty panels.
			if (this.PendingCount == 0)
				ProductsValidated ();
			// Otherwise, ensure that the certifications are valid.
			else {
				foreach (ProductActivation product in this.CurrentTeacher.User.Products) {
					if (product.Product.Certifications.IsValid) {
						this.PendingCount--;
						if (this.PendingCount == 0)
							ProductsValidated ();
					}
					else {
						product.Product.Certifications.InvokeOnRequestItemsCompleted (new EventHandler (OnProductCertificationsValidated));
						product.Product.Certifications.Refresh ();
					}
				}
			}
		}

		void OnProductCertificationsValidated(object sender, EventArgs e)
		{
			this.PendingCount--;
			if (this.PendingCount == 0)
				ProductsValidated ();
		}

		/// <summary>
		/// Second stage: reloads all certifications and waits until each one's product list is
		/// loaded before binding.
		/// </summary>
		void ProductsValidated ()
		{
			var certs = Certification.LoadAllCertifications ();
			this.PendingCount = certs.Length;

			// If we have no certifications to check for validation, bind the classes to the panel.
			if (this.PendingCount == 0)
				BindPanels ();
			// Otherwise, ensure that the certifications valid.
			else {
				foreach (var cert in certs) {
					// Only lists that are valid and empty are counted immediately; all others are
					// refreshed and counted in the callback.
					if (cert.Products.IsValid && cert.Products.IsEmpty) {
						this.PendingCount--;
						if (this.PendingCount == 0)
							BindPanels ();
					}
					else {
						cert.Products.InvokeOnRequestItemsCompleted (new EventHandler (OnCertificationProductsValidated));
						cert.Products.Refresh ();
					}
				}
			}
		}

		void OnCertificationProductsValidated(object sender, EventArgs e)
		{
			this.PendingCount--;
			if (this.PendingCount == 0)
				BindPanels ();
		}

		void BindPanels ()
		{
			// Marks the panels to be rebuilt on the next MakeVisible as well.
			this.NeedsRefresh = true;
			ApplyPanels ();
		}

		/// <summary>
		/// Disposes the old panel before replacing it, so the previous collection panel is
		/// released.
		/// </summary>
		void ApplyPanels ()
		{
			var panel = PanelHost.Child as CollectionPanel;
			if (panel != null)
				panel.Dispose ();
			this.PanelHost.Child = new CollectionPanel (this.CurrentTeacher.Classes,
				typeof (ClassWithCertificationsPanel));
		}

		#region IVisibilityTransition Members

		/// <summary>
		/// Makes the control visible.
		/// </summary>
		public void MakeVisible()
		{
			if (this.NeedsRefresh)
				ApplyPanels ();
			((Storyboard)Resources[ClientUI.FadeInTransitionResourceKey]).Begin (this);
		}

		/// <summary>
		/// Makes the control invisible.
		/// </summary>
		public void MakeInvisible()
		{
			((Storyboard)Resources[ClientUI.FadeOutTransitionResourceKey]).Begin (this);
		}

		#endregion

		#region IClosableControl Members

		/// <summary>
		/// Closes the control.
		/// </summary>
		public bool Close()
		{
			if (this.PanelHost.Child is CollectionPanel)
				((CollectionPanel)this.PanelHost.Child).Dispose ();
			return true;
		}

		#endregion
	}
}
