using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Allador.Util;
using DalviLin.Data;
using DalviLin.WCF;
using ObviRix.Setup;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The offline content screen's preloader where the portal cannot be reached, read as
	/// OfflineContent reads it.
	/// </summary>
	[Collection("LocalDB")]
	public class PreloadThreadTests : DataTestBase
	{
		static PreloadThread Preload(int cdId)
		{
			// No portal address is configured here.
			OrbisServer.OrbisServerURL = null;
			OrbisServer.Current.ClearLastServerAccessCheck();

			int reports = 0;
			var preloader = new PreloadThread(Guid.NewGuid(), cdId);
			preloader.ProgressChanged += delegate { Interlocked.Increment(ref reports); };
			Assert.True(SpinWait.SpinUntil(() => !string.IsNullOrEmpty(preloader.ErrorMessage), 30000));
			// The screen shows the error, then cancels the preloader; nothing was fetched.
			preloader.Cancel();
			Assert.Null(preloader.Progress);
			Assert.Null(preloader.RetrieverStatus);
			return preloader;
		}

		[Fact]
		public void UnreachablePortalEndsThePreloadWithAnError()
		{
			var product = new Product(new Random().Next(100000, 200000)) { Title = "Routers", OutlineFile = "routers.xml" };
			product.Save();

			Assert.Contains("server", Preload(product.ID).ErrorMessage);
			Assert.Contains("course", Preload(-1).ErrorMessage);
		}
	}

	/// <summary>
	/// Each kind of source the content setup screen lists, as its panel asks for the courses
	/// installed there.
	/// </summary>
	public class SetupContentSourceTests
	{
		static IEnumerable<string> InstalledCourses(ContentSource source)
		{
			IEnumerable<string> courses = new string[0];
			var done = new ManualResetEvent(false);
			source.GetInstalledCourses(list => { courses = list; done.Set(); });
			Assert.True(done.WaitOne(10000));
			return courses;
		}

		[Theory]
		[InlineData(ContentSourceType.Media)]
		[InlineData(ContentSourceType.Network)]
		[InlineData(ContentSourceType.Local)]
		public void SourceListsTheOutlinesInItsFolderAndNothingWhenTheFolderIsMissing(ContentSourceType sourceType)
		{
			string share = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			Directory.CreateDirectory(Path.Combine(share, "courses", "outlines"));
			File.WriteAllText(Path.Combine(share, "courses", "outlines", "routers.xml"), "<Outline />");
			Func<string, ContentSource> source = folder => sourceType == ContentSourceType.Network
				? new ContentSource { SourceType = sourceType, Network = share, Path = folder }
				: new ContentSource { SourceType = sourceType, Path = Path.Combine(share, folder) };

			Assert.Equal(new[] { "routers.xml" }, InstalledCourses(source("courses")));
			Assert.Null(InstalledCourses(source("missing")));
			bool resolved;
			Assert.Equal(Path.Combine(share, "missing"), source("missing").Resolve("", false, out resolved));
			Assert.False(resolved);
		}
	}
}
