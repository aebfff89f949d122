using System;
using System.Xml;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Common;
using ValroDex.Interop;

namespace ValroDex.Resources
{
	/// <summary>
	/// Defines the interface of a class that works with resources.
	/// </summary>
	public interface IResourceRequestor
	{
		void NotifySimClosing();
		void SubmitResponse(string viewerResponseXml);
	}
	/// <summary>
	/// Defines a class that interfaces with an external program to edit a resources.
	/// </summary>
	public interface IWindowedResourceEditor
	{
		System.Drawing.Icon GetIcon();
		string GetTitle();
		void SetParent(IEditorParent parent, Control parentControl);
		void LoadResource(string resourceXml, string searchPath);
		string GetEditedResource();
		bool SaveResourcePreProcess(string resourceFilename, ref string resourceXml);
	}
	public interface IEditorParent
	{
		void ResourceChanged();
		void HideAll();
		void ShowAll();
		string GetCurrentResourceFilename();
		bool EnsureSaved();
	}
	
	/// <summary>
	/// Defines a class that views a resource.
	/// </summary>
	public interface IResourceViewer
	{
		void LoadResource(string resourceXml, string contextXml, IResourceRequestor requestor, IDataRetriever dataRetriever);
		void CloseResource(bool suppressResponses, bool terminateViewer);
	}
	/// <summary>
	/// Defines a class that edits a resource.
	/// </summary>
	public interface IResourceEditor
	{
		Resource EditResource(string resourceXml, string contextXml, IDataRetriever dataRetriever);
		void FinishEditing();
	}

	/// <summary>
	/// Defines a ViewerResponse object that can be created from and marshaled to XML.
	/// </summary>
	public class ViewerResponse : InfiniteMarshalByRef
	{
		/// <summary>
		/// Contains data about a resource response.
		/// </summary>
		public class ResultsWrapper : InfiniteMarshalByRef
		{
			internal Guid resourceId;
			internal Credit credit;
			internal float actualScore;
			internal float possibleScore;
			internal TimeSpan time;
			internal string feedback = String.Empty;
			internal string data = String.Empty;
			internal readonly AnswerCollection answers = new AnswerCollection();
		
			/// <summary>
			/// Only the resource id is copied from the resource. Credit defaults to Pass, scores to
			/// 0, time to zero, and feedback and data to empty strings.
			/// </summary>
			protected internal ResultsWrapper(Resource resource)
			{
				this.resourceId = resource.ResourceId;
			}
			protected internal ResultsWrapper(XmlElement resultsElement)
			{
				LoadXml(resultsElement);
			}

			private void LoadXml(XmlElement resultsElement)
			{
				// A missing resource_id yields Guid.Empty. Every other attribute here is required,
				// and a missing one throws a NullReferenceException.
				resourceId = (resultsElement.Attributes["resource_id"] == null) ? Guid.Empty : new Guid(resultsElement.Attributes["resource_id"].Value);
				// Parsing ignores case, so "pass" and "PASS" both map to Credit.Pass. Any name
				// that is not a Credit member throws.
				credit = (Credit)Enum.Parse(typeof(Credit), resultsElement.Attributes["credit"].Value, true);
				// The en-US culture must match BuildXml. Under a culture that uses a comma decimal
				// separator, "2.5" would otherwise fail to parse or parse as a different number.
				actualScore = Convert.ToSingle(resultsElement.Attributes["actual_score"].Value, CultureInfo.GetCultureInfo("en-US"));
				possibleScore = Convert.ToSingle(resultsElement.Attributes["possible_score"].Value, CultureInfo.GetCultureInfo("en-US"));
				time = TimeSpan.FromSeconds(Convert.ToDouble(resultsElement.Attributes["time"].Value, CultureInfo.GetCultureInfo("en-US")));

				// The list is cleared first so that each "answer" child read below is added
				// exactly once.
				answers.Clear();
				foreach(XmlNode node in resultsElement.ChildNodes)
					switch(node.Name.ToLower())
				{
					case "feedback":
						feedback = GlobalCommon.Text.Xml.GetElementTextValue((XmlElement)node);
						break;
					case "answer":
						Answer res = new Answer((XmlElement)node);
						answers.Add(res);
						break;
				}
				// The data attribute is read after the child nodes and is required. If it is
				// absent, the load throws even after feedback and answers have been filled.
				data = resultsElement.Attributes["data"].Value;
			}

			protected internal void BuildXml(XmlElement resultsElement)
			{
				// RemoveAll drops existing attributes and children, so building into a reused
				// element does not duplicate feedback or answer nodes.
				resultsElement.RemoveAll();

				resultsElement.SetAttribute("resource_id", resourceId.ToString());
				resultsElement.SetAttribute("credit", credit.ToString() );
				// Scores are written with en-US formatting so the decimal separator is always a
				// period, matching the en-US parse in LoadXml whatever the host culture is.
				resultsElement.SetAttribute("actual_score", actualScore.ToString(CultureInfo.GetCultureInfo("en-US")) );
				resultsElement.SetAttribute("possible_score", possibleScore.ToString(CultureInfo.GetCultureInfo("en-US")));
				resultsElement.SetAttribute("time", ((int)time.TotalSeconds).ToString());

				XmlNode feedbackNode = resultsElement.OwnerDocument.CreateElement("feedback");
				resultsElement.AppendChild(feedbackNode);
				// Feedback is wrapped in CDATA so that markup in the text survives without
				// escaping.
				feedbackNode.AppendChild(feedbackNode.OwnerDocument.CreateCDataSection(feedback));
				
				foreach(Answer answer in answers)
				{
					XmlNode node = resultsElement.OwnerDocument.CreateElement("answer");
					resultsElement.AppendChild(node);
					answer.BuildXml((XmlElement)node);
				}

				resultsElement.SetAttribute("data", data);
			}

			public Guid ResourceId { get {return resourceId; } }
			public Credit Credit { get {return credit;} set {credit = value;} }
			public float ActualScore {get {return actualScore;} set {actualScore = value;}}
			public float PossibleScore { get {return possibleScore;} set {possibleScore = value;} }
			public TimeSpan Time { get {return time;} set {time = value;}}
			public string Feedback { get {return feedback;} set {feedback = value;} }
			public string Data { get {return data;} set {data = value;} }
			public AnswerCollection Answers { get {return answers;} }
		}
		public class ResultContext : InfiniteMarshalByRef
		{
			internal Guid contextId;

			protected internal ResultContext(XmlElement resultContextElement)
			{
				LoadXml(resultContextElement);
			}
			protected internal ResultContext(Context context)
			{
				this.contextId = context.Id;
			}
			private void LoadXml(XmlElement resultContextElement)
			{
				// The context_id attribute is required. A missing or malformed value throws while
				// constructing the response.
				contextId = new Guid(resultContextElement.Attributes["context_id"].Value);
			}
			protected internal void BuildXml(XmlElement resultContextElement)
			{
				resultContextElement.SetAttribute("context_id", contextId.ToString());
			}
			public Guid Id {get {return contextId;}}
		}

		internal ResultContext contextWrapper;
		internal ResultsWrapper resultsWrapper;

		/// <summary>
		/// Creates a new instance of a ViewerResponse object using the specified Resource and Context object.
		/// </summary>
		/// <param name="resource">The Resource object from which data should be taken.</param>
		/// <param name="context">The context in which the resource response was completed.</param>
		public ViewerResponse(Resource resource, Context context)
		{
			resultsWrapper = new ResultsWrapper(resource);
			contextWrapper = new ResultContext(context);
		}
		/// <summary>
		/// Creates a new instance of a ViewerResponse from the specified xml string.
		/// </summary>
		/// <param name="viewerResponseXml">The root element of a Viewer Response Xml document as a string.</param>
		public ViewerResponse(string viewerResponseXml)
		{
			LoadXml(viewerResponseXml);
		}

		public ResultContext Context { get {return contextWrapper;} }
		public ResultsWrapper Results { get {return resultsWrapper;} }

		/// <summary>
		/// Gets the XML string.
		/// </summary>
		/// <returns>The XML string.</returns>
		public override string ToString()
		{
			return GenerateXml();
		}

		private void LoadXml(string xml)
		{
			XmlDocument viewerResponseDocument = new XmlDocument();
			viewerResponseDocument.LoadXml(xml);
			// Child elements are matched by name, ignoring case, and unknown names are skipped. If
			// either element is missing, its wrapper stays null, and Context or Results then
			// return null.
			foreach(XmlNode node in viewerResponseDocument.DocumentElement.ChildNodes)
				switch(node.Name.ToLower())
			{
				case "results":
					resultsWrapper = new ResultsWrapper((XmlElement)node);
					break;
				case "context":
					contextWrapper = new ResultContext((XmlElement)node);
					break;
			}
		}

		/// <summary>
		/// Gets a valid Xml string that represents this object.
		/// </summary>
		/// <returns>Returns the xml string representation of this ViewerResponse.</returns>
		public string GenerateXml()
		{
			XmlDocument viewerResponseDocument = new System.Xml.XmlDocument();
			// The template is an empty root element. LoadXml(XmlDocument) appends a filled
			// element for each wrapper that is set.
			viewerResponseDocument.LoadXml("<viewer_response/>");
			LoadXml(viewerResponseDocument);
			return viewerResponseDocument.OuterXml;
		}
		/// <summary>
		/// Populates the specified xml document with an xml representation of this Viewer Response Object.
		/// </summary>
		/// <param name="xml">The xml document to working in.</param>
		private void LoadXml(XmlDocument xml)
		{
			// A null wrapper is skipped, so a response loaded without a context or results element
			// can still be written back out.
			if(contextWrapper != null)
			{
				XmlElement node = xml.CreateElement("context");
				xml.DocumentElement.AppendChild(node);
				contextWrapper.BuildXml(node);
			}
			if(resultsWrapper != null)
			{
				XmlElement node = xml.CreateElement("results");
				xml.DocumentElement.AppendChild(node);
				resultsWrapper.BuildXml(node);
			}
		}

		/// <summary>
		/// A collection of answers.
		/// </summary>
		public class AnswerCollection : InfiniteMarshalByRef, System.Collections.ICollection
		{
			/// <summary>
			/// This is an untyped list. Add accepts only Answer, so the casts in the indexers and
			/// in BuildXml hold.
			/// </summary>
			internal readonly System.Collections.ArrayList answers = new System.Collections.ArrayList();
			public AnswerCollection()
			{
			}
			public Answer this[int index]
			{
				get {return (Answer)answers[index];}
			}
			/// <summary>
			/// This is a linear search that returns the first answer whose Id matches, or null if
			/// none does. Duplicate ids cannot be told apart.
			/// </summary>
			public Answer this[string id]
			{
				get
				{
					Answer result = null;
					foreach(Answer res in answers)
						if(res.Id == id)
					{
						result = res;
						break;
					}
					return result;
				}
			}
			public void Add(Answer answer)
			{
				answers.Add(answer);
			}
			public void Clear()
			{
				answers.Clear();
			}

			#region ICollection Members
			/// <summary>
			/// Gets a value indicating whether the collection is synchronized.
			/// </summary>
			public bool IsSynchronized
			{
				get {return answers.IsSynchronized;}
			}

			/// <summary>
			/// Gets the count of the collection.
			/// </summary>
			public int Count
			{
				get {return answers.Count;}
			}
			public void CopyTo(System.Array array, int index)
			{
				answers.CopyTo(array, index);
			}
			public object SyncRoot
			{
				get {return answers.SyncRoot;}
			}

			#endregion
			#region IEnumerable Members

			public System.Collections.IEnumerator GetEnumerator()
			{
				return answers.GetEnumerator();
			}

			#endregion
		}
	}
	/// <summary>
	/// The type of answer that a given ViewerResponse.Result.Answer represents.
	/// </summary>
	public enum AnswerType
	{
		Generic,
		PerformTask,
		DoNotPerformTask,
		UnnecessaryTask,
		Positive = PerformTask,
		Negative = DoNotPerformTask,
		NotApplicable = UnnecessaryTask,
		// A task that carries points, and one that does not
		Completable = PerformTask,
		NonCompletable = 4,
	}
	public enum Credit
	{
		Pass,
		Fail,
		Correct = Pass,
		MetCredit = Pass,
		NoCredit = Fail,
	}
}
