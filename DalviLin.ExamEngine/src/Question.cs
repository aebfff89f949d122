/*
 * Wraps a question leaf. Its ID, question record and child leaves are captured when it is built.
 * The objective header and text are looked up through the supplied ExamBase by the record's
 * objective leaf ID. The selected-question record starts unset and is assigned later, as ExamFile
 * does for items with a matching ID. Status is derived from that record.
 */
using System;

namespace DalviLin.ExamEngine
{
    public class Question : ExamItem
    {
        internal readonly int Id;
        internal readonly ExamDBLeaves ChildLeaves;
        internal readonly String ObjectiveText;
        internal readonly String ObjectiveHeaderText;
        internal readonly ExamDBLeaf.QuestionRecord QuestionData;
        internal ExamDBLeaf.SelectedQuestionRecord SelectedData;

        public Question(ExamBase examBase, ExamDBLeaf examLeaf)
        {
            Id = examLeaf.ID;
            QuestionData = examLeaf.Question;
            examBase.FindObjective(QuestionData.ObjectiveID.LeafId, out ObjectiveHeaderText, out ObjectiveText);
            ChildLeaves = examLeaf.Items;
        }

        public override string Description => QuestionData.Description;
        public override int ID => Id;
        public string Explanation => QuestionData.Explanation;
        public ExamDBLeaves Items => ChildLeaves;
        public string Objective => ObjectiveText;
        public string ObjectiveHeader => ObjectiveHeaderText;
        public ExamDBLeaf.QuestionRecord QuestionRecord => QuestionData;
        public ExamDB.QuestionTypeValues QuestionType => QuestionData.QuestionType;
        public string Reference => QuestionData.Reference;

        public ExamDBLeaf.SelectedQuestionRecord SelectedQuestionRecord
        {
            get { return SelectedData; }
            set { SelectedData = value; }
        }

        /// <summary>
        /// Without a selected record the question reports Available; once one is attached, that
        /// record's own status is returned.
        /// </summary>
        public ExamDB.StatusValues Status => SelectedQuestionRecord != null
            ? SelectedQuestionRecord.Status
            : ExamDB.StatusValues.Available;
    }
}
