using System.Windows;
using System.Windows.Controls;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.WCF;

namespace ObviRix.Home {
	/// <summary>
	/// Interaction logic for ContactInfo.xaml
	/// </summary>
	public partial class ContactInfo : UserControl, IAvailableOffline, IVisibilityTransition {
		public ContactInfo() {
			InitializeComponent();

			// Don't try connecting if we aren't logged in.
			if (User.Current != null) {
				// Check the server to see if it's online and get the contact info.
				if (OrbisServer.Current.OrbisServerIsAccessible) {
                    Command cmd = new Command();
                    cmd.CommandType = CommandType.GetContactInfo;
                    cmd.SetParamByName("CustomerId", User.Current.CustomerId);
					DataClientQueue.Add(cmd, delegate (Command serverResponseCommand) {
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, 
							(System.Threading.ThreadStart)delegate() {
							if (!string.IsNullOrEmpty(serverResponseCommand.GetParamByName("XamlString"))) {
								// We got new Contact Info. Show it
								this.ShowContactInfo(serverResponseCommand.GetParamByName("XamlString"));
								// Save it so we can show it while offline (next time)
								Settings.Current.SetSetting("ContactInfo.XamlString." + User.Current.CustomerId,
									serverResponseCommand.GetParamByName("XamlString"));
							}
						}); // end of anonymous delegate called by Dispatcher.BeginInvoke
					}); // end of anonymous delegate called by DataClientQueue.Add
				} // end of OrbisServerIsAccessible
				else { // Check the settings to see if we have an old version saved.
					string xaml = Settings.Current.GetSetting("ContactInfo.XamlString." + User.Current.CustomerId);
					if (!string.IsNullOrEmpty(xaml))
                        this.ShowContactInfo(xaml);
				}
			}
		}

		void ShowContactInfo(string xaml) {
			try {
				if (!IsSafeXaml(xaml))
					return;
				System.IO.StringReader sr = new System.IO.StringReader(xaml);
				System.Xml.XmlReader xr = System.Xml.XmlReader.Create(sr);
				ContentScroller.Content = (System.Windows.Markup.XamlReader.Load(xr));
			} catch {
				// Sometimes our xaml isn't valid. That's ok, It's just info.
			}
		}

		// Accepts only plain presentation elements, with no custom type mappings,
		// object providers, external loaders or markup extensions other than resource lookups.
		private static bool IsSafeXaml(string xaml) {
			const string presentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
			const string xamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
			const string xmlNs = "http://www.w3.org/XML/1998/namespace";
			const string xmlnsNs = "http://www.w3.org/2000/xmlns/";
			string[] blocked = { "ObjectDataProvider", "XmlDataProvider", "ResourceDictionary", "Frame", "WebBrowser", "PageContent", "DocumentReference" };
			using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(new System.IO.StringReader(xaml))) {
				while (xr.Read()) {
					if (xr.NodeType == System.Xml.XmlNodeType.ProcessingInstruction)
						return false;
					if (xr.NodeType != System.Xml.XmlNodeType.Element)
						continue;
					if (xr.NamespaceURI != presentationNs)
						return false;
					string typeName = xr.LocalName;
					int dot = typeName.IndexOf('.');
					if (dot >= 0)
						typeName = typeName.Substring(0, dot);
					if (System.Array.IndexOf(blocked, typeName) >= 0)
						return false;
					while (xr.MoveToNextAttribute()) {
						string ns = xr.NamespaceURI;
						if (ns == xmlnsNs)
							continue;
						if (ns == xamlNs) {
							if (xr.LocalName != "Name" && xr.LocalName != "Key")
								return false;
						} else if (ns.Length != 0 && ns != presentationNs && ns != xmlNs) {
							return false;
						}
						string v = xr.Value.TrimStart();
						if (v.StartsWith("{") && !v.StartsWith("{}")) {
							if (!(v.StartsWith("{StaticResource") || v.StartsWith("{DynamicResource")) || v.IndexOf('{', 1) >= 0)
								return false;
						}
					}
					xr.MoveToElement();
				}
			}
			return true;
		}

		public void MakeVisible() {
			((System.Windows.Media.Animation.Storyboard)Resources["MakeVisible"]).Begin(this);
		}
		public void MakeInvisible() {
			((System.Windows.Media.Animation.Storyboard)Resources["MakeInvisible"]).Begin(this);
		}
	}
}
