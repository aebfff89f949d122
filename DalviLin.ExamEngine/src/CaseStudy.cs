using System.Collections.Generic;

using DalviLin.Legacy.TreeData;

using ExamEngineConstants = DalviLin.ExamEngine.ExamDB;

namespace DalviLin.ExamEngine
	{
	/// <summary>
	/// A case study wraps one leaf of either case-study record type; only the record matching the
	/// leaf's type is set, the other stays null.
	/// </summary>
	public class CaseStudy : ExamItem
		{
		internal readonly ExamDBLeaf.CaseStudy2Record Study2Record;
		internal readonly ExamDBLeaf.CaseStudyRecord StudyRecord;
		internal readonly int LeafId;
		internal readonly List<Question> QuestionList = new List<Question>();
		internal ExamDBLeaf.CaseQuestionRecord QuestionRecord;

		public CaseStudy(ExamDBLeaf examLeaf)
			{
			LeafId = examLeaf.ID;
			switch (examLeaf.RecordType)
				{
				case ExamDBLeaf.RecordTypes.CaseStudy:
					StudyRecord = examLeaf.CaseStudy;
					break;
				case ExamDBLeaf.RecordTypes.CaseStudy2:
					Study2Record = examLeaf.CaseStudy2;
					break;
				}
			}

		public ExamDBLeaf.CaseQuestionRecord CaseQuestionRecord
			{
			get { return QuestionRecord; }
			set { QuestionRecord = value; }
			}

		/// <summary>
		/// Falls back to the version 2 record whenever the version 1 record is null, so a leaf of
		/// neither type reaches a null record here.
		/// </summary>
		public override string Description
			{
			get
				{
				if (StudyRecord != null)
					{
					return StudyRecord.Description;
					}
				else
					{
					return Study2Record.Description;
					}
				}
			}

		public override int ID
			{
			get { return LeafId; }
			}

		public List<Question> Questions
			{
			get { return QuestionList; }
			}

		public ExamEngineConstants.StatusValues Status
			{
			get
				{
				// Until a case question record is assigned, status reads as Available and the
				// question count as 0.
				if (CaseQuestionRecord != null)
					{
					return CaseQuestionRecord.Status;
					}
				else
					//The status returned if we haven't gotten a Case Question Record to figure out what the status in this current exam
					//is.  This might happen if you are asking about the status while we are still loading the exam, but we haven't
					//gotten to building the case study question.
					{
					return ExamEngineConstants.StatusValues.Available;
					}
				}
			}

		public int TotalNumberQuestions
			{
			get
				{
				if (CaseQuestionRecord != null)
					{
					return CaseQuestionRecord.TotalNumberQuestions;
					}
				//The normal value we want to return if we haven't gotten a new number.
				else
					{
					return 0;
					}
				}
			}
		}
	}
