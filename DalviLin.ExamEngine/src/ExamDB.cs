/*
 * Typed layer over TreeDB for exam files. Each constructor passes ExamDBLeaves and ExamDBLeaf as
 * the collection and leaf types, so the base builds these types and Items can cast to them. The
 * nested enums give the stored values for exam settings, such as StatusValues, whose Available is
 * what CaseStudy.Status returns before it has a case question record.
 */
using System;

using DalviLin.Legacy.TreeData;

namespace DalviLin.ExamEngine
	{
	public class ExamDB : TreeDB
		{
		public enum ExamModeValues
			{
			StudyMode = 0,
			TestMode = 1,
			TestModewithFeedback = 2,
			}

		public enum HTMLAlignValues
			{
			None = 0,
			Top = 1,
			Bottom = 2,
			Left = 3,
			Right = 4,
			Client = 5,
			}

		public enum MultipleChoiceTypeValues
			{
			Single = 0,
			Multiple = 1,
			}

		public enum QuestionTypeValues
			{
			DragandDrop = 0,
			FIB = 1,
			HotSpot = 2,
			MultipleChoice = 3,
			SelectandConnect = 4,
			Sequence = 5,
			Simulation = 6,
			Treeview = 7,
			}

		public enum ReportAnalysisValues
			{
			HeadersandObjectives = 0,
			ObjectivesOnly = 1,
			Suppress = 2,
			}

		public enum SequenceTypeValues
			{
			Single = 0,
			Dual = 1,
			}

		public enum ShapeValues
			{
			Box = 0,
			Frame = 1,
			TopLine = 2,
			BottomLine = 3,
			LeftLine = 4,
			RightLine = 5,
			Spacer = 6,
			}

		public enum StatusValues
			{
			Available = 0,
			Include = 1,
			Exclude = 2,
			}

		public enum StyleValues
			{
			Lowered = 0,
			Raised = 1,
			}

		/// <summary>
		/// Uses the same T.U(13) name as the Exam property.
		/// </summary>
		public ExamDB(bool writable) : base(T.U(13), writable, typeof (ExamDBLeaves), typeof (ExamDBLeaf))
			{
			}

		public ExamDB(string filename, bool writable) : base(filename, writable, typeof(ExamDBLeaves), typeof(ExamDBLeaf))
			{
			}

		/// <summary>
		/// Defaults to a database that is not writable.
		/// </summary>
		public ExamDB() : this(false)
			{
			}

		/// <summary>
		/// Hides base.Items. The cast is valid because every constructor registers ExamDBLeaves as
		/// the collection type.
		/// </summary>
		public new ExamDBLeaves Items
			{
			get { return (ExamDBLeaves) base.Items; }
			}

		public static ExamDB Exam
			{
			// Each access attaches through the default data set and requests typeof(ExamDB), which
			// makes the cast valid.
			get { return (ExamDB) TreeDataSet.DefaultDataSet.AttachTreeDB(T.U(13), typeof (ExamDB)); }
			}

		public ExamDBLeaf NewLeaf(ExamDBLeaf.RecordTypes recType, ExamDBLeaf parentLeaf)
			{
			ExamDBLeaf e = new ExamDBLeaf(this, recType, parentLeaf);
			// The record is loaded before the leaf is returned to the caller.
			e.LoadCurrentRecord();
			return e;
			}

		public ExamDBLeaf NewLeaf(ExamDBLeaf.RecordTypes recType)
			{
			// A null parent is passed to the two-argument overload.
			return NewLeaf(recType, null);
			}
		}
	}
