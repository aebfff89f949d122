using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Lorlaria.Data;
using Lorlaria.Interop;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// The player's objects cross as a BinaryFormatter object[] (Allador.Util.InterProc, whose shared
	/// memory is kernel32's); here they cross a stream and the launcher reads them back.
	/// </summary>
	public class InteropTests
	{
		static object[] SentByPlayer(params object[] objects)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new BinaryFormatter().Serialize(ms, objects);
				ms.Position = 0;
				return (object[])new BinaryFormatter().Deserialize(ms);
			}
		}

		[Fact]
		public void LauncherHandsEachScoreToTheCallbackOrNullWhenNone()
		{
			List<ExamScore> scores = new List<ExamScore>();
			ExamLauncher.ReturnScores(SentByPlayer("other", new ExamScore { RequiredScore = 70, ActualScore = 82.5, TimeSpent = TimeSpan.FromMinutes(12) }), scores.Add);
			ExamScore score = Assert.Single(scores);
			Assert.Equal(new double?[] { 70, 82.5 }, new[] { score.RequiredScore, score.ActualScore });
			Assert.Equal(TimeSpan.FromMinutes(12), score.TimeSpent);

			scores.Clear();
			ExamLauncher.ReturnScores(SentByPlayer("other"), scores.Add);
			ExamLauncher.ReturnScores(null, scores.Add);
			Assert.Equal(new ExamScore[] { null, null }, scores);
		}
	}
}
