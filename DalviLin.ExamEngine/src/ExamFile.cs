/*
 * Opens the exam database for one exam-file leaf, then attaches records from that leaf's children
 * to the matching exam items. An empty exam name passes the reader's file name and open database
 * to OpenDB; any other name is resolved against the reader's path. Each child leaf is matched to
 * items by ID, and its record type decides whether the item is treated as a CaseStudy or a
 * Question.
 */
using System;

namespace DalviLin.ExamEngine
{
    public class ExamFile : ExamBase
    {
        internal readonly ExamReader Reader;
        internal readonly ExamDBLeaf.ExamFileRecord Record;

        public ExamFile(ExamReader examReader, ExamDBLeaf examLeaf)
        {
            Reader = examReader;
            Record = examLeaf.ExamFile;

            if (String.IsNullOrEmpty(Record.ExamName))
                OpenDB(Reader.FileName, examReader.ExamDB);
            else
            {
                // The reader's FileName must parse as an absolute URI; a relative name such as
                // sub/b.db beside C:\x\a.db resolves to C:\x\sub\b.db.
                var examFileUri = new Uri(new Uri(Reader.FileName), Record.ExamName);
                OpenDB(examFileUri.LocalPath);
            }

            foreach (ExamDBLeaf leaf in examLeaf.Items)
                switch (leaf.RecordType)
                {
                    case ExamDBLeaf.RecordTypes.CaseQuestion:
                        // Every item with a matching ID gets the record, and a matching item that
                        // is not a CaseStudy throws InvalidCastException.
                        foreach (ExamItem item in ExamItems)
                            if (item.ID == leaf.ID)
                                ((CaseStudy)item).CaseQuestionRecord = leaf.CaseQuestion;
                        break;
                    case ExamDBLeaf.RecordTypes.SelectedQuestion:
                        foreach (ExamItem item in ExamItems)
                            if (item.ID == leaf.ID)
                                ((Question)item).SelectedQuestionRecord = leaf.SelectedQuestion;
                        break;
                }
        }

        public int TotalNumberQuestions => Record.TotalNumberQuestions;
    }
}
