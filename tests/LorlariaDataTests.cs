using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalviLin.ExamEngine;
using DalviLin.Legacy.TreeData;
using Lorlaria.Data;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// Exam files over XSimDb. TextElement's WPF Dock keeps text, choice, blank and drag elements
	/// from loading under Mono, so these tests build exams from sim questions and drop zones.
	/// </summary>
	public class LorlariaDataTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public LorlariaDataTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// The static Exam.Current is cleared so no later test sees an exam from the deleted
			// folder.
			Exam.Current = null;
			Directory.Delete(dir, true);
		}

		string InDir(string name)
		{
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// The question is saved first because the reference takes its ID. The group is saved last,
		/// after the reference has been added to it.
		/// </summary>
		static QuestionReference AddSim(Exam exam, QuestionGroup group, string name, QuestionUsage usage)
		{
			SimQuestion question = new SimQuestion { Name = name, SimFile = name + ".sim" };
			exam.SaveQuestion(question);
			QuestionReference reference = new QuestionReference { QuestionId = question.ID, Usage = usage, Owner = group };
			exam.SaveQuestionReference(reference);
			group.Questions.Add(reference);
			exam.SaveQuestionGroup(group);
			return reference;
		}

		[Fact]
		public void CreateSaveAndReload()
		{
			// Loading a file that does not exist gives an empty exam, which Flush writes.
			using (Exam exam = Exam.Load(InDir("a.exam"), false))
			{
				Exam.Current = exam;
				exam.Title = "Unit 1";
				exam.PassingScore = 75;
				exam.ExamType = ExamType.REGULAR;
				AddSim(exam, exam.QuestionGroupForNewQuestions, "q1", QuestionUsage.Always);
				AddSim(exam, exam.AddQuestionGroup(), "q2", QuestionUsage.Example);
				Objective top = new Objective { Description = "Networking" };
				// Both links are set by hand: Owner on the child and Items on the parent.
				Objective sub = new Objective { Description = "Routing", Owner = top };
				top.Items.Add(sub);
				exam.Objectives.SaveObjective(sub);
				exam.Objectives.SaveObjective(top);
				exam.Flush();
				Assert.False(exam.NeedSave);
			}
			using (Exam exam = Exam.Load(InDir("a.exam"), false))
			{
				Exam.Current = exam;
				Assert.Equal("Unit 1", exam.Title);
				Assert.Equal(75, exam.PassingScore);
				Assert.Null(exam.TimeLimit);
				// REGULAR reads back as Assessment.
				Assert.Equal(ExamType.Assessment, exam.ExamType);
				// The default group's name starts with a space.
				Assert.Equal(new[] { " Default", "New Group" }, exam.QuestionGroups.Select(g => g.Name));
				Assert.Equal("q1", exam.QuestionGroups[0].Questions.Single().Question.Name);
				// A question saved with usage Example reads back as Never.
				Assert.Equal(QuestionUsage.Never, exam.QuestionGroups[1].Questions.Single().Usage);
				Assert.Equal("q2.sim", ((SimQuestion)exam.LoadQuestionByName("q2")).SimFile);
				Assert.Equal("Routing", exam.Objectives.Items.Single().Items.Single().Description);
			}
		}

		[Fact]
		public void EditQuestionsAndGroups()
		{
			using (Exam exam = Exam.Load(InDir("ed.exam"), false))
			{
				Exam.Current = exam;
				QuestionGroup first = exam.QuestionGroupForNewQuestions, second = exam.AddQuestionGroup();
				QuestionReference a = AddSim(exam, first, "a", QuestionUsage.Always);
				AddSim(exam, second, "b", QuestionUsage.Always);
				// The copy is made before the rename, so it keeps the name "a" under a new ID,
				// while a2 keeps the original ID.
				exam.DuplicateLocalQuestion(a);
				exam.ReplaceQuestion(a.Question, new SimQuestion { ID = a.QuestionId, Name = "a2" });
				exam.ReorderQuestionGroups(second, first);
				// Deleting first moves its questions after those of second, and the group index is
				// renumbered to 0.
				exam.DeleteQuestionGroup(first, second);
				exam.Flush();
			}
			using (Exam exam = Exam.Load(InDir("ed.exam"), false))
			{
				QuestionGroup group = exam.QuestionGroups.Single();
				Assert.Equal(0, group.GroupIndex);
				Assert.Equal(new[] { "b", "a2", "a" }, group.Questions.Select(r => r.Question.Name));
				Assert.NotEqual(group.Questions[1].QuestionId, group.Questions[2].QuestionId);
			}
		}

		[Fact]
		public void ScoreAnswers()
		{
			using (Exam exam = Exam.Load(InDir("s.exam"), false))
			{
				Exam.Current = exam;
				SimQuestion sim = new SimQuestion();
				// The first '¯'-separated field is the score. Without partial scoring, 0.5 scores
				// 0.
				Assert.Equal(1, sim.CalculateScore("1¯done¯30"));
				Assert.Equal(0, sim.CalculateScore("0.5¯done¯30"));
				sim.AllowPartialScore = true;
				Assert.Equal(0.5, sim.CalculateScore("0.5¯done¯30"));
				// With no answer the score stays null, not 0.
				QuestionInstance unanswered = new QuestionInstance(sim, null, 1);
				unanswered.CalculateScore();
				Assert.Null(unanswered.Score);

				// Two zones of group "r" form one row, the zone without a group another; zones with no
				// correct item are right when left empty.
				DragDropQuestion drag = new DragDropQuestion();
				drag.Elements.Add(new DropElement { Group = "r" });
				// Group names match in any case, so "r" and "R" are one row.
				drag.Elements.Add(new DropElement { Group = "R" });
				drag.Elements.Add(new DropElement());
				Assert.Equal(1, drag.CalculateScore("¯¯"));
				Assert.Equal(0, drag.CalculateScore("¯¯7"));
				// A null answer scores 0, even though the empty answer "¯¯" scores 1.
				Assert.Equal(0, drag.CalculateScore(null));
				drag.AllowPartial = true;
				// Partial scoring counts zones, not rows: two of the three zones are right, which
				// gives 2/3.
				Assert.Equal(2 / 3.0, drag.CalculateScore("¯¯7"), 3);
				// drag belongs to no exam, yet the score method set on the current exam changes
				// its score. A weighted sum counts the 2 right zones.
				exam.ScoreMethod = ScoreMethod.WeightedSum;
				Assert.Equal(2, drag.CalculateScore("¯¯7"));
			}
		}

		[Fact]
		public void RandomizeQuestions()
		{
			// The indexes are a permutation of 0 through 19.
			Assert.Equal(Enumerable.Range(0, 20), Randomizer.GenerateRandomIndexes(20).OrderBy(i => i));
			using (Exam exam = Exam.Load(InDir("r.exam"), false))
			{
				Exam.Current = exam;
				QuestionGroup group = exam.QuestionGroupForNewQuestions;
				AddSim(exam, group, "always", QuestionUsage.Always);
				for (int i = 0; i < 5; i++)
					AddSim(exam, group, "pool" + i, QuestionUsage.AsNeeded);
				AddSim(exam, group, "never", QuestionUsage.Never);
				List<QuestionInstance> instances = new List<QuestionInstance>();
				// In random order, the Always question still comes first, Never questions are left
				// out, and the pool fills up to 4 distinct questions.
				group.BuildQuestionInstances(instances, true, 4);
				List<string> names = instances.Select(q => q.Question.Name).ToList();
				Assert.Equal(4, names.Distinct().Count());
				Assert.Equal("always", names[0]);
				Assert.DoesNotContain("never", names);
			}
		}

		[Fact]
		public void BuildQuestionInstancesInOrderCountsAlwaysOnce()
		{
			using (Exam exam = Exam.Load(InDir("o.exam"), false))
			{
				Exam.Current = exam;
				QuestionGroup group = exam.QuestionGroupForNewQuestions;
				AddSim(exam, group, "always1", QuestionUsage.Always);
				AddSim(exam, group, "always2", QuestionUsage.Always);
				for (int i = 0; i < 5; i++)
					AddSim(exam, group, "pool" + i, QuestionUsage.AsNeeded);
				List<QuestionInstance> instances = new List<QuestionInstance>();
				// In order, both Always questions count toward the 5, so only 3 come from the
				// pool: 2 + 3 = 5.
				group.BuildQuestionInstances(instances, false, 5);
				Assert.Equal(new[] { "always1", "always2", "pool0", "pool1", "pool2" }, instances.Select(q => q.Question.Name));
			}
		}

		[Fact]
		public void ExportAsTextAndImportMalformedFile()
		{
			using (Exam exam = Exam.Load(InDir("e.exam"), false))
			{
				Exam.Current = exam;
				SimQuestion question = (SimQuestion)AddSim(exam, exam.QuestionGroupForNewQuestions, "q1", QuestionUsage.Always).Question;
				question.Instructions = "<Paragraph>Run it</Paragraph>";
				question.Explanation = "<FlowDocument><Paragraph>Because</Paragraph></FlowDocument>";
				question.Exhibit = "a.png|b.png";
				exam.ExportAsText(InDir("e.txt"));
			}
			string[] lines = File.ReadAllLines(InDir("e.txt"));
			Assert.Equal(new[] { "--Q[q] q1", "--Q-- SimQuestion", "--SimQuestion--", "<Paragraph>Run it" }, lines.Take(4));
			Assert.Equal(new[] { "--SimFile--", "q1.sim", "--EXPLANATION--", "<FlowDocument><Paragraph>Because" }, lines.SkipWhile(l => l != "--SimFile--").Take(4));
			// The exhibit is split at '|' into one file per line, at the end of the export.
			Assert.Equal(new[] { "--EXHIBIT--", "a.png", "b.png" }, lines.Skip(lines.Length - 3));

			// A name line with no question after it ends the import after the group is made.
			File.WriteAllText(InDir("bad.txt"), "--Q[q] Last");
			using (Exam imported = Exam.ImportQuestionsFromTextFile(InDir("bad.txt")))
			{
				// The imported exam is named after the text file, with the extension .exam.
				Assert.Equal(InDir("bad.exam"), imported.Filename);
				Assert.Equal("Imported Questions", imported.QuestionGroups.Single().Name);
				Assert.Empty(imported.QuestionGroups.Single().Questions);
			}
		}

		[Fact]
		public void LinkAndImportQuestionsFromAnotherExam()
		{
			using (Exam bank = Exam.Load(InDir("bank.exam"), false))
			{
				Exam.Current = bank;
				AddSim(bank, bank.QuestionGroupForNewQuestions, "shared", QuestionUsage.Always);
				bank.Flush();
			}
			using (Exam exam = Exam.Load(InDir("main.exam"), false))
			using (Exam bank = Exam.Load(InDir("bank.exam"), false))
			{
				Exam.Current = exam;
				QuestionReference[] picked = bank.QuestionGroups[0].Questions.ToArray();
				// Linking keeps a reference to the bank's question, while importing copies it
				// under a new ID.
				exam.LinkToExternalQuestions(exam.QuestionGroupForNewQuestions, bank.Filename, picked);
				exam.ImportExternalQuestions(bank.Filename, exam.QuestionGroupForNewQuestions, picked);
				exam.Flush();
			}
			using (Exam exam = Exam.Load(InDir("main.exam"), false))
			{
				Exam.Current = exam;
				QuestionReference[] references = exam.QuestionGroups[0].Questions.ToArray();
				// The linked file is stored by its bare name.
				Assert.Equal("bank.exam", references[0].File.Filename);
				Assert.True(references[0].Question.IsLinked);
				Assert.Equal("shared", references[1].Question.Name);
				Assert.False(references[1].Question.IsLinked);
				Assert.NotEqual(references[0].QuestionId, references[1].QuestionId);
			}
		}

		[Fact]
		public void LockAndUnlock()
		{
			string user = "Ann";
			using (Exam exam = Exam.Load(InDir("l.exam"), false))
			{
				exam.Title = "changed";
				Assert.True(Exam.Lock(exam.Filename, ref user));
				Assert.True(File.Exists(exam.Filename));
			}
			// A lock file from someone else blocks Lock and returns that person's name through
			// user.
			File.WriteAllText(InDir("other.exam.lock"), "Bob");
			Assert.False(Exam.Lock(InDir("other.exam"), ref user));
			Assert.Equal("Bob", user);
			Exam.UnlockAll();
			// UnlockAll removes the lock taken above.
			Assert.False(File.Exists(InDir("l.exam.lock")));
		}

		[Fact]
		public void ImportLegacyExamWithItsObjective()
		{
			string legacyFile = InDir("legacy.qzx");
			using (ExamDB db = new ExamDB(legacyFile, true))
			{
				// NewLeaf takes the parent leaf: the header hangs under Objectives, the objective
				// under the header, and the simulation under the question.
				ExamDBLeaf header = db.NewLeaf(ExamDBLeaf.RecordTypes.Header, db.NewLeaf(ExamDBLeaf.RecordTypes.Objectives));
				header.Header.Description = "Networking";
				ExamDBLeaf objective = db.NewLeaf(ExamDBLeaf.RecordTypes.Objective, header);
				objective.Objective.Description = "Routing";
				ExamDBLeaf question = db.NewLeaf(ExamDBLeaf.RecordTypes.Question, db.NewLeaf(ExamDBLeaf.RecordTypes.Questions));
				question.Question.Description = "Router";
				question.Question.QuestionType = ExamDB.QuestionTypeValues.Simulation;
				question.Question.ObjectiveID = new Reference { LeafId = objective.ID };
				db.NewLeaf(ExamDBLeaf.RecordTypes.cSimulation, question).cSimulation.Simulation = "router.sim";
			}
			using (Exam imported = Exam.ImportLegacyExam(legacyFile))
			using (Exam exam = Exam.Load(InDir("target.exam"), false))
			{
				Exam.Current = exam;
				exam.ImportExternalQuestions(legacyFile, exam.QuestionGroupForNewQuestions, imported.QuestionGroups[0].Questions.ToArray());
				SimQuestion copy = (SimQuestion)exam.QuestionGroupForNewQuestions.Questions[0].Question;
				Assert.Equal(new[] { "Router", "router.sim" }, new[] { copy.Name, copy.SimFile });
				Objective routing = exam.Objectives.LoadObjective(copy.ObjectiveId);
				// After import, the header's description becomes the owner of the objective.
				Assert.Equal(new[] { "Networking", "Routing" }, new[] { ((Objective)routing.Owner).Description, routing.Description });
			}
		}
	}
}
