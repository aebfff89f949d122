/*
 * Checks the legacy tree storage. The first test writes an exam through ExamDB leaves, reads it
 * back with ExamReader (including the question-to-objective links) and reattaches the file through
 * TreeDataSet. The second round-trips a TypedDataRecord holding an image, a 10 MB blob and an
 * integer, showing that each field consumes exactly its own bytes.
 */
using System.IO;
using DalviLin.ExamEngine;
using DalviLin.Legacy.TreeData;
using Xunit;

namespace DalviLin.Tests
{
	public class TreeDataTests
	{
		[Fact]
		public void ExamWrittenThroughTreeDBIsReadBack()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dat");
			// Disposing the ExamDB at the end of the block writes the file before ExamReader opens
			// it.
			using (ExamDB db = new ExamDB(file, true))
			{
				// The second argument makes the header a child of a new Objectives leaf.
				ExamDBLeaf header = db.NewLeaf(ExamDBLeaf.RecordTypes.Header, db.NewLeaf(ExamDBLeaf.RecordTypes.Objectives));
				header.Header.Description = "Header";
				ExamDBLeaf objective = db.NewLeaf(ExamDBLeaf.RecordTypes.Objective, header);
				objective.Objective.Description = "Objective";
				ExamDBLeaf questions = db.NewLeaf(ExamDBLeaf.RecordTypes.Questions);
				ExamDBLeaf.QuestionRecord q1 = db.NewLeaf(ExamDBLeaf.RecordTypes.Question, questions).Question;
				q1.Description = "Q1";
				// The reader follows this reference to the objective, then to the objective's
				// parent, to get both Objective and ObjectiveHeader.
				q1.ObjectiveID = new Reference { LeafId = objective.ID };
				// Q2 keeps the default objective id, a leaf that does not exist.
				db.NewLeaf(ExamDBLeaf.RecordTypes.Question, questions).Question.Description = "Q2";
			}

			ExamReader reader = new ExamReader(file);
			reader.Open();
			Question first = (Question)reader.ExamItems[0], second = (Question)reader.ExamItems[1];
			Assert.Equal(new[] { "Q1", "Header", "Objective" }, new[] { first.Description, first.ObjectiveHeader, first.Objective });
			// An objective id that points at no leaf gives empty strings rather than an exception.
			Assert.Equal(new[] { "Q2", "", "" }, new[] { second.Description, second.ObjectiveHeader, second.Objective });
			reader.Close();
			using (TreeDataSet set = new TreeDataSet())
				Assert.Equal(file, set.AttachTreeDB(file, typeof(ExamDB)).Filename);
		}

		/// <summary>
		/// Load and Update must handle the fields in the same order, since each Load... call reads
		/// exactly what the matching Update... call wrote.
		/// </summary>
		class PictureRecord : TypedDataRecord
		{
			public System.Drawing.Image Picture;
			public MemoryStream Blob = new MemoryStream();
			public int After;
			public override void Load(BinaryReader reader) { LoadImageField(reader, ref Picture); LoadBlobField(reader, Blob); LoadIntegerField(reader, ref After); }
			public override bool Update(BinaryWriter writer) { UpdateImageField(writer, Picture); UpdateBlobField(writer, Blob); UpdateIntegerField(writer, After); return true; }
		}

		[Fact]
		public void BitmapAndTenMegabyteBlobAreStoredAndLaterFieldsStayAligned()
		{
			PictureRecord written = new PictureRecord { Picture = new System.Drawing.Bitmap(4, 3), After = 42 };
			// 10485760 = 10 × 1024 × 1024 zero bytes.
			written.Blob.SetLength(10485760);
			MemoryStream data = new MemoryStream();
			written.Update(new BinaryWriter(data));
			// Rewound so the reader starts at the first field.
			data.Position = 0;
			PictureRecord read = new PictureRecord();
			read.Load(new BinaryReader(data));
			Assert.Equal(4, read.Picture.Width);
			// Reading 42 after the blob shows the blob field consumed all 10485760 bytes, no more
			// and no less.
			Assert.Equal(42, read.After);
		}
	}
}
