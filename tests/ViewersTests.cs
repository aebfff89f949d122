/*
 * Tests what the viewers rest on rather than the viewers themselves. ScoresTests posts two
 * attempts at a lab and reads back their summary through the local cache. CaptionTests parses SAMI
 * caption files, and HTMLHelperTests collects the files a page links to. SimTasksTests parses
 * simulation task XML and scores labs from stored response-detail strings. Only ScoresTests
 * touches LocalDB, so only it joins the shared collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.Viewers;
using DalviLin.Viewers.SimTasks;
using ValroDex.Resources;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The viewers themselves are WPF and cannot load under Mono; naming any of them does, so
	/// ViewerFactory's choice is not tested here. These cover what the viewers rest on.
	/// </summary>
	[Collection("LocalDB")]
	public class ScoresTests : DataTestBase
	{
		[Fact]
		public void PostedScoresAreKeptOfflineAndReadBackWithTheBest()
		{
			User.Current = NewUser(UserType.Student, Guid.Empty);
			// A random id and outline file name keep these scores apart from those of other tests
			// in the shared database.
			var product = new Product(new Random().Next()) { OutlineFile = "course" + Guid.NewGuid() + ".xml", OutlineGuid = Guid.NewGuid() };
			product.Save();
			RuntimeData.SetData("CURRENT_OUTLINEFILE", product.OutlineFile);
			var outline = new XmlDocument();
			// maxViews='2' is matched exactly by the two attempts posted below.
			outline.LoadXml("<TOC><Section href='intro.htm' index='1'><Resource href='..\\Sims\\lab.rdx' element='3' index='1.2' title='Lab' maxViews='2'/></Section></TOC>");
			XmlNode lab = outline.SelectSingleNode("//Resource");

			// The arguments are required score, actual score, seconds, details string and date.
			// 0.9 ≥ 0.8 passes, while the second attempt's 0.5 fails.
			Scores.PostScore(lab, 0.8f, 0.9f, 60, "110", new DateTime(2020, 1, 1));
			Scores.PostScore(lab, 0.8f, 0.5f, 30, "100", new DateTime(2020, 1, 2));
			// Called after posting, so the figures below come from what was stored.
			Scores.Initialize(product.OutlineFile);

			var info = (ResourceScoreInfo)Scores.GetScoreInfo(User.Current, lab);
			Assert.Equal(2, info.Attempts);
			Assert.Equal(1, info.AttemptsPassed);
			Assert.Equal(0.9f, info.MaxScore);
			// The section holding the lab counts as passed because its one resource has a passing
			// attempt.
			Assert.True(Scores.GetScoreInfo(User.Current, lab.ParentNode).Passed);
			float required, actual;
			string details;
			int seconds;
			// The later attempt (2 January) is the one returned, with its 0.8, 0.5, "100" and 30.
			Assert.True(Scores.GetLastResponseDetails(lab, out required, out actual, out details, out seconds));
			Assert.Equal(new object[] { 0.8f, 0.5f, "100", 30 }, new object[] { required, actual, details, seconds });
			int maxViews;
			// Two views against maxViews 2 counts as exceeded, so the limit is reached at
			// equality.
			Assert.True(Scores.MaxViewsExceeded(lab, out maxViews));
			// Recounting from the outline, which holds one lab resource, sets SimCount to 1.
			product.FixProductResourceCounts();
			Assert.Equal(1, product.SimCount);
		}
	}

	public class CaptionTests
	{
		[Fact]
		public void SamiCaptionsAreTimedLines()
		{
			string file = Path.GetTempFileName();
			// Sync starts are in milliseconds: 0, 4000 and 9500.
			File.WriteAllText(file, "<SAMI><BODY><SYNC Start='0'><P>Welcome.</P></SYNC><SYNC Start='4000'><P>Open the<BR />console</P></SYNC>" +
				"<SYNC Start='9500'><P>Done</P></SYNC></BODY></SAMI>");
			var captions = new SAMIDocument(file);
			int marker;

			Assert.True(captions.Loaded);
			// ShowCaption takes seconds. 5 s = 5000 ms falls between 4000 and 9500, giving the
			// second caption (marker 1), with the BR turned into "\r\n".
			Assert.Equal("Open the\r\nconsole", captions.ShowCaption(5, out marker));
			Assert.Equal(1, marker);
			// 2 s falls before 4000 ms, so the first caption, with marker 0.
			Assert.Equal("Welcome.", captions.ShowCaption(2, out marker));
			Assert.Equal(0, marker);
			// Text joins all captions in document order.
			Assert.Equal("Welcome.  Open the\r\nconsole Done", captions.Text);
		}

		[Fact]
		public void MalformedCaptionFileThrowsAndMissingOneIsNotLoaded()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<SAMI><BODY><SYNC Start='0'>unclosed</BODY>");
			// Unclosed tags make the constructor throw. A missing file does not throw; it only
			// leaves Loaded false.
			Assert.Throws<XmlException>(() => new SAMIDocument(file));
			Assert.False(new SAMIDocument(file + ".missing").Loaded);
		}
	}

	public class HTMLHelperTests
	{
		[Fact]
		public void FilesAPageNeedsAreFoundUnderItsContentRoot()
		{
			// The content root is the parent of the "lesson" folder, and the page lies one level
			// below it.
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "lesson")).Parent.FullName;
			File.WriteAllText(Path.Combine(root, "lesson", "page.htm"),
				"<html><head><link href=\"style.css\" rel=\"stylesheet\"><link href=../shared/site.css></head><body>" +
				"<!-- <img src=\"old.png\"> --><img alt=\"x\" src=\"pics/a%20b.png\"><a href=\"clip.wmv\">video</a>" +
				"<a href=\"next.htm?audio=narr.wav\">next</a><a href=\"#top\">top</a></body></html>");
			var paths = new List<string>();

			// The page path is given relative to the root, and the results are relative to the
			// root as well.
			HTMLHelper.BuildFilePathsForHTML(root, Path.Combine("lesson", "page.htm"), paths);

			// The commented-out image and "#top" are skipped. "%20" is decoded and "../shared"
			// resolves above "lesson". The video adds its ".cc.smi" and ".mnu" siblings, and the
			// audio file named in the query string is picked up. Order matters because the
			// sequences are compared item by item.
			var expected = new[] { "lesson\\style.css", "shared\\site.css", "lesson\\pics\\a b.png", "lesson\\clip.wmv", "lesson\\clip.cc.smi",
				"lesson\\clip.mnu", "lesson\\next.htm", "lesson\\narr.wav" };
			// Expected paths are written with backslashes and converted to the platform separator,
			// so the test also holds under Mono.
			Assert.Equal(expected.Select(p => p.Replace('\\', Path.DirectorySeparatorChar)), paths);
		}
	}

	public class SimTasksTests
	{
		/// <summary>
		/// Three tasks: a positive one whose group combines two eval items (AND, then OR), a
		/// negative "Do not reboot", and a positive one marked unnecessary. {0} takes a new Guid
		/// per test.
		/// </summary>
		const string Lab = "<resource guid='{0}' type='simulation' subtype='OBaseSim'><OBaseSim startupObject='pc1'><tasks>" +
			"<task description='Set the address' positive='true'><taskGroup combineStyle='AND' subTitle='Addressing'>" +
			"<evalItem isEvent='false' name='IP' value='10.0.0.1' capturedValue='' combineStyle='AND' evalStyle='ValueMatch' path='pc1\\nic%5C0' subTitle='IP set'/>" +
			"<evalItem isEvent='false' name='Mask' value='255.0.0.0' capturedValue='' combineStyle='OR' evalStyle='ValueMatch' path='pc1\\nic%5C0'/>" +
			"</taskGroup></task><task description='Do not reboot' positive='false'/><task description='Leave the firewall' positive='true' unnecessary='true'/>" +
			"</tasks></OBaseSim></resource>";

		[Fact]
		public void LabIsScoredFromItsStoredResponseDetails()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, string.Format(Lab, Guid.NewGuid()));
			var lab = new ObaseSimResource(File.ReadAllText(file));
			var group = (TaskGroup)lab.Tasks[0].TaskItems[0];
			// The path text is pc1\nic%5C0. Splitting on the backslash gives "pc1" and "nic%5C0",
			// and decoding %5C yields "nic\0".
			Assert.Equal(new[] { "pc1", "nic\\0" }, ((EvalItem)group.TaskItems[0]).PathItems);
			Assert.Equal(CombineStyle.OR, group.TaskItems[1].CombineStyle);

			var response = new ViewerResponse(lab, new Context(Guid.Empty));
			ResponseDetails.BuildViewerResponseFromDetails(lab, response, "11000", false);
			// One of two possible points is earned with "11000".
			Assert.Equal(new[] { 1f, 2f }, new[] { response.Results.ActualScore, response.Results.PossibleScore });
			// Each detail line after the task description starts with a digit, as in "1Addressing"
			// and "0IP set".
			Assert.Equal("Set the address\r\n1Addressing\r\n0IP set", response.Results.Answers[0].Details);
			// Extracting gives back the very string the response was built from, so building and
			// extracting round-trip for this lab.
			Assert.Equal("11000", ResponseDetails.ExtractResponseDetails(false, lab, response));

			// A negative task that was left alone gives no answer and no points.
			response = new ViewerResponse(lab, new Context(Guid.Empty));
			ResponseDetails.BuildViewerResponseFromDetails(lab, response, "11010", false);
			// With "11010" the possible score drops to 1 while the actual score stays 1, and the
			// string still round-trips.
			Assert.Equal(new[] { 1f, 1f }, new[] { response.Results.ActualScore, response.Results.PossibleScore });
			Assert.Equal("11010", ResponseDetails.ExtractResponseDetails(false, lab, response));
		}

		[Fact]
		public void SimulationTaskWithoutPositiveIsPositive()
		{
			var sim = new SilverSimResource(string.Format("<resource guid='{0}' type='simulation' subtype='SilverSim'><tasks>" +
				"<task description='Save the file'/><task description='Do not reboot' positive='false'/></tasks></resource>", Guid.NewGuid()));
			// A task with no positive attribute is read as positive; only positive='false' makes
			// it negative.
			Assert.Equal(new[] { true, false }, sim.Tasks.Select(t => t.Positive));
		}
	}
}
